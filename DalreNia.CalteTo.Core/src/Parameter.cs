/*
 * Bundles three tuning values, a double and two integers, which the constructor sets together. The
 * properties do no checking, so any value, including zero or a negative, is stored as given.
 */
namespace DalreNia.CalteTo.Core
{
    internal class Parameter
    {
        private double splitBaseNumber;

        public double SplitBaseNumber
        {
            get { return splitBaseNumber; }
            set { splitBaseNumber = value; }
        }

        private int subdivisionBaseNumber;

        public int SubdivisionBaseNumber
        {
            get { return subdivisionBaseNumber; }
            set { subdivisionBaseNumber = value; }
        }

        private int rTreeMaxNode;

        public int RTreeMaxNode
        {
            get { return rTreeMaxNode; }
            set { rTreeMaxNode = value; }
        }

        public Parameter(double splitBaseNumber, int subdivisionBaseNumber, int rTreeMaxNode)
        {
            this.SplitBaseNumber = splitBaseNumber;
            this.SubdivisionBaseNumber = subdivisionBaseNumber;
            this.RTreeMaxNode = rTreeMaxNode;
        }

        /// <summary>
        /// Chains to the full constructor, so a Parameter built without arguments holds 0.95, 3 and
        /// 10, in that order.
        /// </summary>
        public Parameter()
            : this(0.95, 3, 10)
        {
        }
    }
}
