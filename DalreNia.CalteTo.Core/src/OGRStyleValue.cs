namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// One parsed style parameter: bValid is 1 once a value was read, and the value sits in
    /// pszValue, dfValue or nValue according to the parameter type, in the unit eUnit.
    /// </summary>
    internal class OGRStyleValue
    {
        public string pszValue;
        public double dfValue;
        public int nValue;
        public int bValid;
        public OGRSTUnitId eUnit;
    }
}
