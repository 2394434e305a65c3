/*
 * Holds a postal address as six strings in a value type. Each property has only a setter, so
 * values can be assigned but not read back through these properties.
 */
namespace DalreNia.CalteTo.Core
{
    internal struct ContactAddress
    {
        private string address;
        private string addressType;
        private string city;
        private string country;
        private string postCode;
        private string stateOrProvince;

        internal string AddressType
        {
            set { addressType = value; }
        }

        internal string City
        {
            set { city = value; }
        }

        internal string Address
        {
            set { address = value; }
        }

        internal string StateOrProvince
        {
            set { stateOrProvince = value; }
        }

        internal string PostCode
        {
            set { postCode = value; }
        }

        internal string Country
        {
            set { country = value; }
        }
    
    }
}
