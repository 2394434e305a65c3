/*
 * Base projection class that holds a warning code, which starts at zero.
 */
namespace DalreNia.CalteTo.Core
{
    internal class TransBaseProj
    {
        protected long m_WarningCode = 0;
        public TransBaseProj() { }

        public virtual long GetWarning()
        {

            return m_WarningCode;
        }
    }
}
