/*
 * Holds an organization name and a person name in two write-only fields; nothing here reads them
 * back.
 */
namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Defines the ContactPerson class information.
    /// </summary>
    internal struct ContactPerson
    {
        private string organization;
        internal string Organization
        {
            set { organization = value; }
        }
        private string person;
        internal string Person
        {
            set { person = value; }
        }

    }
}
