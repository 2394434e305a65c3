/*
 * Pairs a label string with the screen point where it sits; both are set only by the constructor
 * and are read-only afterwards.
 */
namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// A default-constructed instance has a null Label and a default Location, since no field
    /// initialisers run.
    /// </summary>
    internal struct GraticuleLabel
    {
        private string label;
        private ScreenPointF location;

        public GraticuleLabel(string label, ScreenPointF location)
        {
            this.label = label;
            this.location = location;
        }

        public string Label
        {
            get { return label; }
        }

        public ScreenPointF Location
        {
            get { return location; }
        }
    }
}
