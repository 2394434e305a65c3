using System.Collections.ObjectModel;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// The iso lines traced for one level: each line is the row of points where it crosses cell
    /// edges, each point carrying the level as its value.
    /// </summary>
    internal class LevelLines
    {
        private double levelValue;
        private Collection<Collection<GridCell>> lines;

        public LevelLines()
        {
            lines = new Collection<Collection<GridCell>>();
        }

        public double LevelValue
        {
            get { return levelValue; }
            set { levelValue = value; }
        }

        public Collection<Collection<GridCell>> Lines
        {
            get { return lines; }
        }
    }
}
