using System;
using System.Reflection;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Represents the coefficients of empirical semivariogram function.
    /// </summary>
    [Serializable]
    public class EmpiricalFunctionCoefficients
    {
        /// <summary>
        /// No checks are made on these values: zero, negative or NaN are stored and returned as
        /// given.
        /// </summary>
        [Obfuscation(Exclude = true)]
        private double range;
        [Obfuscation(Exclude = true)]
        private double nugget;
        [Obfuscation(Exclude = true)]
        private double sill;

        /// <summary>Initializes a new instance of the <see cref="EmpiricalFunctionCoefficients"/> class.</summary>
        public EmpiricalFunctionCoefficients() : this(0, 0, 0)
        {
        }

        /// <summary>Initializes a new instance of the <see cref="EmpiricalFunctionCoefficients"/> class.</summary>
        public EmpiricalFunctionCoefficients(double range, double sill, double nugget)
        {
            // The parameter order is range, sill, nugget, which differs from the field order, so
            // positional callers must follow the signature.
            this.range = range;
            this.sill = sill;
            this.nugget = nugget;
        }

        /// <summary>Gets or sets the range.</summary>
        /// <value>The range.</value>
        public double Range
        {
            get { return range; }
            set { range = value; }
        }

        /// <summary>Gets or sets the nugget.</summary>
        /// <value>The nugget.</value>
        public double Nugget
        {
            get { return nugget; }
            set { nugget = value; }
        }

        /// <summary>Gets or sets the sill.</summary>
        /// <value>The sill.</value>
        public double Sill
        {
            get { return sill; }
            set { sill = value; }
        }
    }
}
