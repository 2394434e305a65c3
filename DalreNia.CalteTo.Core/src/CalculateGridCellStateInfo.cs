using System.Threading;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// What one CellValueCalculator work item needs: the model, the cell's extent, the grid
    /// definition, the shared cell matrix with the cell's row (IndexY) and column (IndexX), and
    /// the event set once the last cell is done.
    /// </summary>
    internal class CalculateGridCellStateInfo
    {
        private KrigingGridInterpolationModel model;
        private RectangleShape cellExtent;
        private GridDefinition gridDefinition;
        private GridCell[,] cells;
        private int indexX;
        private int indexY;
        private ManualResetEvent finished;

        public CalculateGridCellStateInfo(KrigingGridInterpolationModel model, RectangleShape cellExtent, GridDefinition gridDefinition, GridCell[,] cells, int indexX, int indexY, ManualResetEvent finished)
        {
            this.model = model;
            this.cellExtent = cellExtent;
            this.gridDefinition = gridDefinition;
            this.cells = cells;
            this.indexX = indexX;
            this.indexY = indexY;
            this.finished = finished;
        }

        public KrigingGridInterpolationModel Model
        {
            get { return model; }
        }

        public RectangleShape CellExtent
        {
            get { return cellExtent; }
        }

        public GridDefinition GridDefinition
        {
            get { return gridDefinition; }
        }

        public GridCell[,] Cells
        {
            get { return cells; }
        }

        public int IndexX
        {
            get { return indexX; }
        }

        public int IndexY
        {
            get { return indexY; }
        }

        public ManualResetEvent Finished
        {
            get { return finished; }
        }
    }
}
