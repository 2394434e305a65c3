/*
 * Tracks, for a grid of valued cells that iso lines are traced through, which grid edges a trace
 * has already crossed and which edges lie on a boundary. A trace may start from a boundary edge
 * and must stop at one. The constructor stores the cell array and sizes one flag array for
 * horizontal edges and one for vertical edges. It marks the outer frame as boundary and, when a
 * no-data value is given, also marks the edges of the cell squares that touch each no-data cell.
 * Callers ask the PermitEnter methods whether a trace may start on or continue across an edge,
 * record crossed edges with SignRow and SignColumn, and get the interpolated crossing point from
 * GetEnterPoint. All methods share the sign and boundary arrays, so marks left by one trace affect
 * every later query on the same instance.
 */
using System;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Wrappers of BaseGrid. Used to recording whether a point can be passed, and boundary point in Grid.
    /// </summary>
    internal class FunctionGrid
    {
        /// <summary>
        /// This is a tolerance in coordinate units. GetEnterPoint treats a new crossing point as a
        /// repeat of the previous one when both X and Y differ by less than this.
        /// </summary>
        private const double precision = 1e-7;
        /// <summary>
        /// Holds one flag per horizontal edge. Entry [row, c] covers the edge between columns c and
        /// c+1 of that row, so the array is ColumnCount - 1 wide. A flag becomes true once a trace
        /// has crossed that edge.
        /// </summary>
        public bool[,] signRowGrid;
        /// <summary>
        /// Holds one flag per vertical edge. Entry [r, column] covers the edge between rows r and
        /// r+1 of that column, so the array is RowCount - 1 tall. A flag becomes true once the edge
        /// is crossed.
        /// </summary>
        public bool[,] signColumnGrid;
        /// <summary>
        /// Marks the horizontal edges that are boundary, indexed like signRowGrid. These are the
        /// grid's first and last rows plus the edges beside no-data cells.
        /// </summary>
        public bool[,] boundaryRowGrid;
        /// <summary>
        /// Marks the vertical edges that are boundary, indexed like signColumnGrid. These are the
        /// first and last columns plus the edges beside no-data cells.
        /// </summary>
        public bool[,] boundaryColumnGrid;

        /// <summary>
        /// Holds the caller's array by reference, not a copy, indexed [row, column].
        /// </summary>
        private GridCell[,] gridCell;

        private int rowCount;
        /// <summary>
        /// RowCount
        /// </summary>
        public int RowCount
        {
            get { return rowCount; }
            private set { rowCount = value; }
        }

        private int columnCount;
        /// <summary>
        /// ColumnCount
        /// </summary>
        public int ColumnCount
        {
            get { return columnCount; }
            private set { columnCount = value; }
        }
        private bool hasNoDatavalue;
        /// <summary>
        /// Wether The grid has Nodata value or not
        /// </summary>
        public bool HasNoDatavalue
        {
            get { return hasNoDatavalue; }
            private set { hasNoDatavalue = value; }
        }

        /// <summary>
        /// constructor
        /// </summary>
        public FunctionGrid(GridCell[,] grid, double noDataValue)
        {
            // double.Equals treats NaN as equal to NaN. Passing NaN therefore means the grid has
            // no no-data value, and only the outer frame becomes boundary.
            if (!noDataValue.Equals(double.NaN))
            {
                HasNoDatavalue = true;

                CreateFunctionGrid(grid, noDataValue);
            }
            else
            {
                HasNoDatavalue = false;

                CreateFunctionGrid(grid);
            }
        }

        /// <summary>
        /// Sign Row has be walked.
        /// </summary>
        public void SignRow(int lowwerColumnIndex, int upperColumnIndex, int rowIndex)
        {

            // Marks the edges from lowwerColumnIndex up to, but not including, upperColumnIndex.
            // Adjacent columns (c, c+1) mark exactly one edge, and equal indices mark nothing.
            for (int i = lowwerColumnIndex; i < upperColumnIndex; i++)
            {
                signRowGrid[rowIndex, i] = true;
            }
        }
        /// <summary>
        /// Sign column has be walked.
        /// </summary>
        public void SignColumn(int lowwerRowIndex, int upperRowIndex, int ColumnIndex)
        {

            // Uses the same half-open range as SignRow, but runs down rows of one column.
            for (int i = lowwerRowIndex; i < upperRowIndex; i++)
            {
                signColumnGrid[i, ColumnIndex] = true;
            }
        }
        /// <summary>
        /// Whether the row can be walked or not .
        /// </summary>
        public bool PermitEnterRowStart(int lowwerColumnIndex, int upperColumnIndex, int rowIndex, double isoValue, IsoTrackDirection enterDirection)
        {
            // A trace may start here only if three tests pass. The edge must not have been
            // crossed. If it is a boundary edge, it must be enterable from enterDirection. The iso
            // value must fall on the edge between its two end cells. Non-boundary edges skip the
            // direction test.
            bool isCanPass = true;
            //If has be passed, it can not.
            if (!CanThroughRow(lowwerColumnIndex, upperColumnIndex, rowIndex))
            {
                isCanPass = false;
            }
            //Neither boundary row can has two boundary points.
            else if (IsBoundaryRow(lowwerColumnIndex, upperColumnIndex, rowIndex))
            {
                if (!CanEnterBoundaryRow(lowwerColumnIndex, upperColumnIndex, rowIndex, enterDirection))
                {
                    isCanPass = false;
                }
            }


            if (isCanPass)
            {
                double cellValue1;
                double cellValue2;
                // Both end cells lie in rowIndex, at the two column indices. For example, cells
                // valued 2 and 6 pass with isoValue 4, pass with isoValue 6 because it equals an
                // end, and fail with isoValue 7.
                if (enterDirection == IsoTrackDirection.Top)
                {
                    cellValue1 = this.gridCell[rowIndex, upperColumnIndex].Value;
                    cellValue2 = this.gridCell[rowIndex, lowwerColumnIndex].Value;
                }
                else
                {
                    cellValue1 = this.gridCell[rowIndex, lowwerColumnIndex].Value;
                    cellValue2 = this.gridCell[rowIndex, upperColumnIndex].Value;
                }
                //I line has to cross the line we need to draw.
                if (!IsValidIsoValue(cellValue1, cellValue2, isoValue))
                {
                    isCanPass = false;
                }
            }
            return isCanPass;
        }
        /// <summary>
        /// Whether the column can be walked or not .
        /// </summary>
        public bool PermitEnterColumnStart(int lowwerRowIndex, int upperRowIndex, int ColumnIndex, double isoValue, IsoTrackDirection enterDirection)
        {
            // This is the column form of PermitEnterRowStart. The edge runs down ColumnIndex
            // between the two row indices, and Left and Right take the place of Top and Bottom in
            // the boundary test.
            bool isCanPass = true;
            //If has be passed, it can not.
            if (!CanThroughColumn(lowwerRowIndex, upperRowIndex, ColumnIndex))
            {
                isCanPass = false;

            }
            else if (IsBoundaryColumn(lowwerRowIndex, upperRowIndex, ColumnIndex))
            {
                if (!CanEnterBoundaryColumn(lowwerRowIndex, upperRowIndex, ColumnIndex, enterDirection))
                {
                    isCanPass = false;
                }
            }

            if (isCanPass)
            {
                double cellValue1;
                double cellValue2;
                // Both end cells lie in ColumnIndex, at the two row indices.
                if (enterDirection == IsoTrackDirection.Right)
                {
                    cellValue1 = this.gridCell[upperRowIndex, ColumnIndex].Value;
                    cellValue2 = this.gridCell[lowwerRowIndex, ColumnIndex].Value;
                }
                else
                {
                    cellValue1 = this.gridCell[lowwerRowIndex, ColumnIndex].Value;
                    cellValue2 = this.gridCell[upperRowIndex, ColumnIndex].Value;
                }

                if (!IsValidIsoValue(cellValue1, cellValue2, isoValue))
                {
                    isCanPass = false;
                }
            }
            return isCanPass;
        }
        ///// <summary>
        ///// Whether the row can be walked or not .It only can walk as boundary.
        ///// </summary>
        public bool PermitEnterRowStartOnlyBoundary(int lowwerColumnIndex, int upperColumnIndex, int rowIndex, double isoValue, IsoTrackDirection enterDirection)
        {
            // Unlike PermitEnterRowStart, this refuses a non-boundary edge outright. Only edges on
            // the frame or beside no-data can start a trace here.
            bool isCanPass = true;
            //If has be passed, it can not.
            if (!CanThroughRow(lowwerColumnIndex, upperColumnIndex, rowIndex))
            {
                isCanPass = false;
            }
            //Neither boundary row can has two boundary points.
            if (!IsBoundaryRow(lowwerColumnIndex, upperColumnIndex, rowIndex))
            {
                // This test is not chained to the crossed test above. Both tests only ever clear
                // isCanPass, so a crossed edge still yields false.
                isCanPass = false;
            }
            else if (!CanEnterBoundaryRow(lowwerColumnIndex, upperColumnIndex, rowIndex, enterDirection))
            {
                isCanPass = false;
            }
            else
            {
                double cellValue1;
                double cellValue2;
                if (enterDirection == IsoTrackDirection.Top)
                {
                    cellValue1 = this.gridCell[rowIndex, upperColumnIndex].Value;
                    cellValue2 = this.gridCell[rowIndex, lowwerColumnIndex].Value;
                }
                else
                {
                    cellValue1 = this.gridCell[rowIndex, lowwerColumnIndex].Value;
                    cellValue2 = this.gridCell[rowIndex, upperColumnIndex].Value;
                }
                //I line has to cross the line we need to draw.
                if (!IsValidIsoValue(cellValue1, cellValue2, isoValue))
                {
                    isCanPass = false;
                }
            }
            return isCanPass;
        }
        /// <summary>
        /// Whether the column can be walked or not .It only can walk as boundary.
        /// </summary>
        public bool PermitEnterColumnStartOnlyBoundary(int lowwerRowIndex, int upperRowIndex, int ColumnIndex, double isoValue, IsoTrackDirection enterDirection)
        {
            // This is the column form of PermitEnterRowStartOnlyBoundary. It needs an uncrossed
            // boundary edge that is enterable from enterDirection and whose end values bracket
            // isoValue.
            bool isCanPass = true;
            //If has be passed, it can not.
            if (!CanThroughColumn(lowwerRowIndex, upperRowIndex, ColumnIndex))
            {
                isCanPass = false;
            }

            if (!IsBoundaryColumn(lowwerRowIndex, upperRowIndex, ColumnIndex))
            {
                isCanPass = false;
            }
            else if (!CanEnterBoundaryColumn(lowwerRowIndex, upperRowIndex, ColumnIndex, enterDirection))
            {
                isCanPass = false;
            }

            else
            {
                double cellValue1;
                double cellValue2;
                if (enterDirection == IsoTrackDirection.Right)
                {
                    cellValue1 = this.gridCell[upperRowIndex, ColumnIndex].Value;
                    cellValue2 = this.gridCell[lowwerRowIndex, ColumnIndex].Value;
                }
                else
                {
                    cellValue1 = this.gridCell[lowwerRowIndex, ColumnIndex].Value;
                    cellValue2 = this.gridCell[upperRowIndex, ColumnIndex].Value;
                }

                if (!IsValidIsoValue(cellValue1, cellValue2, isoValue))
                {
                    isCanPass = false;
                }
            }
            return isCanPass;
        }
        /// <summary>
        /// Whether the row can be walked or not . It only can walk as boundary.
        /// </summary>
        public bool PermitEnterRowContinue(int lowwerColumnIndex, int upperColumnIndex, int rowIndex)
        {
            // Decides whether an ongoing trace may cross this edge. A crossed edge refuses. A
            // boundary edge refuses and is marked as crossed. Any other edge is allowed and is not
            // marked here.
            bool isCanPass = true;
            //If has be passed, it can not,;
            if (!CanThroughRow(lowwerColumnIndex, upperColumnIndex, rowIndex))
            {
                isCanPass = false;
            }
            else if (IsBoundaryRow(lowwerColumnIndex, upperColumnIndex, rowIndex))
            {
                // Marking the edge makes any later start check on it fail the crossed test, so the
                // trace's end edge cannot start another trace.
                SignRow(lowwerColumnIndex, upperColumnIndex, rowIndex);
                isCanPass = false;
            }
            return isCanPass;
        }
        /// <summary>
        /// Whether the column can be walked or not . It only can walk as boundary.
        /// </summary>
        public bool PermitEnterColumnContinue(int lowwerRowIndex, int upperRowIndex, int ColumnIndex)
        {
            // This is the column form of PermitEnterRowContinue. It marks boundary edges in the
            // same way when it stops at them.
            bool isCanPass = true;
            //If has be passed, it can not,;
            if (!CanThroughColumn(lowwerRowIndex, upperRowIndex, ColumnIndex))
            {
                isCanPass = false;

            }
            else if (IsBoundaryColumn(lowwerRowIndex, upperRowIndex, ColumnIndex))
            {
                SignColumn(lowwerRowIndex, upperRowIndex, ColumnIndex);
                isCanPass = false;
            }
            return isCanPass;
        }
        /// <summary>
        /// Calculate hitpoint.Fix isovalue and and two index of point which we create hit point between.
        /// </summary>
        public GridCell GetEnterPoint(double isoValue, IsoIndexPoint enterIndex1, IsoIndexPoint enterIndex2, GridCell previousCell)
        {
            // In each IsoIndexPoint, X is the row and Y the column, matching the order GetCell
            // takes.
            GridCell gridCell1 = GetCell(enterIndex1.X, enterIndex1.Y);
            GridCell gridCell2 = GetCell(enterIndex2.X, enterIndex2.Y);

            // Interpolates linearly between the two cell centres. For example, values 10 at X 0
            // and 20 at X 4 with isoValue 15 give a ratio of 0.5 and X 2. The two values must
            // differ, as the IsValidIsoValue checks in the Permit methods require, or the
            // denominator is zero.
            double distanceRatio = Math.Abs(isoValue - gridCell1.Value) / Math.Abs(gridCell2.Value - gridCell1.Value);
            double x = gridCell1.CenterX * (1 - distanceRatio) + gridCell2.CenterX * distanceRatio;
            double y = gridCell1.CenterY * (1 - distanceRatio) + gridCell2.CenterY * distanceRatio;
            GridCell enterCell = new GridCell(x, y, isoValue);
            // Returns null when the new point repeats previousCell within precision in both X and
            // Y, so repeated vertices can be dropped. A null previousCell skips this check.
            if (previousCell != null)
            {
                if (Math.Abs(enterCell.CenterX - previousCell.CenterX) < precision && Math.Abs(enterCell.CenterY - previousCell.CenterY) < precision)
                {
                    return null;
                }
            }
            return enterCell;
        }
        /// <summary>
        /// Calculate hitpoint.Fix isovalue and and two index of point which we create hit point between.
        /// </summary>

        public GridCell GetEnterPoint(double isoValue, int pointIndexX1, int pointIndexY1, int pointIndexX2, int pointIndexY2)
        {
            // Builds index points from (row, column) pairs and passes no previous cell. This
            // overload therefore never returns null for a repeated point.
            IsoIndexPoint enterpoint1 = new IsoIndexPoint(pointIndexX1, pointIndexY1);
            IsoIndexPoint enterpoint2 = new IsoIndexPoint(pointIndexX2, pointIndexY2);
            return GetEnterPoint(isoValue, enterpoint1, enterpoint2, null);
        }
        /// <summary>
        /// Get value of cell by index.
        /// </summary>
        public GridCell GetCell(int rowIndex, int columnIndex)
        {
            // Indices outside the grid throw IndexOutOfRangeException from the array itself.
            return gridCell[rowIndex, columnIndex];
        }
        /// <summary>
        /// Used to get cell and cell's index around by left top index point.
        /// </summary>
        public IsoIndexRectangle GetIsoIndexRect(int leftTopIndexX, int leftTopIndexY)
        {
            // Collects the 2x2 square whose top-left corner is at row leftTopIndexX and column
            // leftTopIndexY. Right neighbours add one to Y and bottom neighbours add one to X. X
            // must stay below RowCount - 1 and Y below ColumnCount - 1 so that all four corners
            // exist.
            IsoIndexRectangle isoIndexRect = new IsoIndexRectangle();
            isoIndexRect.TopLeft = GetCell(leftTopIndexX, leftTopIndexY);
            isoIndexRect.RightTop = GetCell(leftTopIndexX, leftTopIndexY + 1);
            isoIndexRect.BottomRight = GetCell(leftTopIndexX + 1, leftTopIndexY + 1);
            isoIndexRect.LeftBottom = GetCell(leftTopIndexX + 1, leftTopIndexY);

            isoIndexRect.IndexTopLeft = new IsoIndexPoint(leftTopIndexX, leftTopIndexY);
            isoIndexRect.IndexRightTop = new IsoIndexPoint(leftTopIndexX, leftTopIndexY + 1);
            isoIndexRect.IndexBottomRight = new IsoIndexPoint(leftTopIndexX + 1, leftTopIndexY + 1);
            isoIndexRect.IndexLeftBottom = new IsoIndexPoint(leftTopIndexX + 1, leftTopIndexY);
            return isoIndexRect;
        }

        private void CreateFunctionGrid(GridCell[,] grid)
        {
            // The grid needs at least one row and one column. With fewer, an edge array gets a
            // negative size and the allocation throws.
            gridCell = grid;
            RowCount = grid.GetLength(0);
            ColumnCount = grid.GetLength(1);

            // The array sizes follow the edge counts. For example, a 3 by 4 grid has 3 x 3
            // horizontal edges and 2 x 4 vertical edges.
            signRowGrid = new bool[RowCount, ColumnCount - 1];
            boundaryRowGrid = new bool[RowCount, ColumnCount - 1];
            signColumnGrid = new bool[RowCount - 1, ColumnCount];
            boundaryColumnGrid = new bool[RowCount - 1, ColumnCount];

            for (int i = 0; i < RowCount; i++)
            {
                InitSignRow(0, ColumnCount - 1, i);
            }
            for (int i = 0; i < ColumnCount; i++)
            {
                InitSignColumn(0, RowCount - 1, i);
            }

            // Every edge of the first and last row and of the first and last column is boundary
            // from the start.
            SetBoundaryRow(0, ColumnCount - 1, 0);
            SetBoundaryRow(0, ColumnCount - 1, RowCount - 1);
            SetBoundaryColumn(0, RowCount - 1, 0);
            SetBoundaryColumn(0, RowCount - 1, ColumnCount - 1);
        }

        private void CreateFunctionGrid(GridCell[,] grid, double noDataValue)
        {
            // The frame is set first, and each no-data cell then adds boundary edges around it.
            CreateFunctionGrid(grid);
            for (int i = 0; i < RowCount; i++)
            {
                for (int j = 0; j < ColumnCount; j++)
                {
                    // The test is exact equality, so a cell counts as no-data only when its value
                    // matches noDataValue exactly.
                    if (grid[i, j].Value == noDataValue)
                    {
                        // For a corner cell, the frame already covers its two outer edges, so only
                        // the two inner edges of the single square touching it are added. For (0,
                        // 0) these are the row 1 edge between columns 0 and 1 and the column 1
                        // edge between rows 0 and 1.
                        if ((i == 0 || i == RowCount - 1) && (j == 0 || j == ColumnCount - 1))
                        {
                            if (i == 0 && j == 0)
                            {
                                SetBoundaryRow(j, j + 1, i + 1);
                                SetBoundaryColumn(i, i + 1, j + 1);
                            }
                            else if (i == 0 && j == ColumnCount - 1)
                            {
                                SetBoundaryRow(j - 1, j, i + 1);
                                SetBoundaryColumn(i, i + 1, j - 1);

                            }
                            else if (i == RowCount - 1 && j == 0)
                            {
                                SetBoundaryRow(j, j + 1, i - 1);
                                SetBoundaryColumn(i - 1, i, j + 1);
                            }
                            else
                            {
                                SetBoundaryRow(j - 1, j, i - 1);
                                SetBoundaryColumn(i - 1, i, j - 1);
                            }
                        }
                        else if (j == 0 || j == ColumnCount - 1)
                        {
                            // For a cell on the left or right side that is not a corner, this
                            // marks every edge of the two squares that share it. That is three
                            // horizontal edges and two vertical runs of two edges each.
                            if (j == 0)
                            {
                                SetBoundaryRow(j, j + 1, i - 1);
                                SetBoundaryRow(j, j + 1, i);
                                SetBoundaryRow(j, j + 1, i + 1);

                                SetBoundaryColumn(i - 1, i + 1, j);
                                SetBoundaryColumn(i - 1, i + 1, j + 1);
                            }
                            else
                            {
                                SetBoundaryRow(j - 1, j, i - 1);
                                SetBoundaryRow(j - 1, j, i);
                                SetBoundaryRow(j - 1, j, i + 1);
                                SetBoundaryColumn(i - 1, i + 1, j - 1);
                                SetBoundaryColumn(i - 1, i + 1, j);

                            }
                        }
                        else if (i == 0 || i == RowCount - 1)
                        {
                            // For a cell on the top or bottom side that is not a corner, this
                            // marks every edge of the two squares that share it, one on each side
                            // of the cell.
                            if (i == 0)
                            {
                                SetBoundaryRow(j - 1, j + 1, i);
                                SetBoundaryRow(j - 1, j + 1, i + 1);

                                SetBoundaryColumn(i, i + 1, j - 1);
                                SetBoundaryColumn(i, i + 1, j);
                                SetBoundaryColumn(i, i + 1, j + 1);
                            }
                            else
                            {
                                SetBoundaryRow(j - 1, j + 1, i - 1);
                                SetBoundaryRow(j - 1, j + 1, i);

                                SetBoundaryColumn(i - 1, i, j - 1);
                                SetBoundaryColumn(i - 1, i, j);
                                SetBoundaryColumn(i - 1, i, j + 1);
                            }
                        }
                        else
                        {
                            // For an interior cell, this marks all twelve edges of the four
                            // squares that share it. These are rows i-1 to i+1 across columns j-1
                            // to j+1, and columns j-1 to j+1 across rows i-1 to i+1.
                            SetBoundaryRow(j - 1, j + 1, i - 1);
                            SetBoundaryRow(j - 1, j + 1, i);
                            SetBoundaryRow(j - 1, j + 1, i + 1);
                            SetBoundaryColumn(i - 1, i + 1, j - 1);
                            SetBoundaryColumn(i - 1, i + 1, j);
                            SetBoundaryColumn(i - 1, i + 1, j + 1);
                        }

                    }
                }
            }
        }
        private bool CanThroughRow(int lowwerColumnIndex, int upperColumnIndex, int rowIndex)
        {
            bool isCanPass = true;
            // Returns true only when no edge in the range has been crossed. An empty range returns
            // true.
            for (int i = lowwerColumnIndex; i < upperColumnIndex; i++)
            {
                if (signRowGrid[rowIndex, i])
                {
                    isCanPass = false;
                    break;
                }
            }

            return isCanPass;
        }

        private bool CanThroughColumn(int lowwerRowIndex, int upperRowIndex, int ColumnIndex)
        {
            bool isCanPass = true;
            for (int i = lowwerRowIndex; i < upperRowIndex; i++)
            {
                if (signColumnGrid[i, ColumnIndex])
                {
                    isCanPass = false;
                    break;
                }
            }
            return isCanPass;
        }

        private bool IsBoundaryRow(int lowwerColumnIndex, int upperColumnIndex, int rowIndex)
        {
            // Returns true only when every edge in the range is boundary. An empty range returns
            // true.
            bool isBoundary = true;
            for (int i = lowwerColumnIndex; i < upperColumnIndex; i++)
            {
                if (!boundaryRowGrid[rowIndex, i])
                {
                    isBoundary = false;
                    break;
                }
            }
            return isBoundary;
        }

        private bool IsBoundaryColumn(int lowwerRowIndex, int upperRowIndex, int ColumnIndex)
        {
            bool isBoundary = true;
            for (int i = lowwerRowIndex; i < upperRowIndex; i++)
            {
                if (!boundaryColumnGrid[i, ColumnIndex])
                {
                    isBoundary = false;
                    break;
                }
            }
            return isBoundary;
        }

        private bool CanEnterBoundaryRow(int lowwerColumnIndex, int upperColumnIndex, int rowIndex, IsoTrackDirection enterDirection)
        {
            // Top entry is allowed on every row but the last and looks at the square below. Bottom
            // entry is allowed on every row but the first and looks at the square above. Entry is
            // allowed only if that square has at least one other side that is not boundary, so a
            // square walled in by boundary edges cannot be entered.
            bool isCanEnter = false;
            if (rowIndex == 0)
            {
                // For example, entering the row 0 edge between columns 2 and 3 from Top is refused
                // when three edges are all boundary: the row 1 edge between columns 2 and 3, and
                // the column 2 and column 3 edges between rows 0 and 1.
                if (enterDirection == IsoTrackDirection.Top && ((!IsBoundaryRow(lowwerColumnIndex, upperColumnIndex, rowIndex + 1)) || !IsBoundaryColumn(rowIndex, rowIndex + 1, lowwerColumnIndex) || !IsBoundaryColumn(rowIndex, rowIndex + 1, upperColumnIndex)))
                {
                    isCanEnter = true;
                }
            }
            else if (rowIndex == RowCount - 1)
            {
                if (enterDirection == IsoTrackDirection.Bottom && ((!IsBoundaryRow(lowwerColumnIndex, upperColumnIndex, rowIndex - 1)) || !IsBoundaryColumn(rowIndex - 1, rowIndex, lowwerColumnIndex) || !IsBoundaryColumn(rowIndex - 1, rowIndex, upperColumnIndex)))
                {
                    isCanEnter = true;
                }
            }
            else
            {
                if (enterDirection == IsoTrackDirection.Top && ((!IsBoundaryRow(lowwerColumnIndex, upperColumnIndex, rowIndex + 1)) || !IsBoundaryColumn(rowIndex, rowIndex + 1, lowwerColumnIndex) || !IsBoundaryColumn(rowIndex, rowIndex + 1, upperColumnIndex)))
                {
                    isCanEnter = true;
                }
                else if (enterDirection == IsoTrackDirection.Bottom && ((!IsBoundaryRow(lowwerColumnIndex, upperColumnIndex, rowIndex - 1)) || !IsBoundaryColumn(rowIndex - 1, rowIndex, lowwerColumnIndex) || !IsBoundaryColumn(rowIndex - 1, rowIndex, upperColumnIndex)))
                {
                    isCanEnter = true;
                }
            }
            return isCanEnter;
        }

        private bool CanEnterBoundaryColumn(int lowwerRowIndex, int upperRowIndex, int ColumnIndex, IsoTrackDirection enterDirection)
        {
            // This is the column counterpart of CanEnterBoundaryRow. Left entry is allowed on
            // every column but the last and looks at the square to the right. Right entry is
            // allowed on every column but the first and looks at the square to the left. Entry
            // again needs at least one other side of that square to be non-boundary.
            bool isCanEnter = false;
            if (ColumnIndex == 0)
            {
                if (enterDirection == IsoTrackDirection.Left && ((!IsBoundaryColumn(lowwerRowIndex, upperRowIndex, ColumnIndex + 1)) || !IsBoundaryRow(ColumnIndex, ColumnIndex + 1, lowwerRowIndex) || !IsBoundaryRow(ColumnIndex, ColumnIndex + 1, upperRowIndex)))
                {
                    isCanEnter = true;
                }
            }
            else if (ColumnIndex == ColumnCount - 1)
            {
                if (enterDirection == IsoTrackDirection.Right && ((!IsBoundaryColumn(lowwerRowIndex, upperRowIndex, ColumnIndex - 1)) || !IsBoundaryRow(ColumnIndex - 1, ColumnIndex, lowwerRowIndex) || !IsBoundaryRow(ColumnIndex - 1, ColumnIndex, upperRowIndex)))
                {
                    isCanEnter = true;
                }
            }
            else
            {
                if (enterDirection == IsoTrackDirection.Left && ((!IsBoundaryColumn(lowwerRowIndex, upperRowIndex, ColumnIndex + 1)) || !IsBoundaryRow(ColumnIndex, ColumnIndex + 1, lowwerRowIndex) || !IsBoundaryRow(ColumnIndex, ColumnIndex + 1, upperRowIndex)))
                {
                    isCanEnter = true;
                }
                else if (enterDirection == IsoTrackDirection.Right && ((!IsBoundaryColumn(lowwerRowIndex, upperRowIndex, ColumnIndex - 1)) || !IsBoundaryRow(ColumnIndex - 1, ColumnIndex, lowwerRowIndex) || !IsBoundaryRow(ColumnIndex - 1, ColumnIndex, upperRowIndex)))
                {
                    isCanEnter = true;
                }
            }
            return isCanEnter;
        }


        private void SetBoundaryRow(int lowwerColumnIndex, int upperColumnIndex, int rowIndex)
        {
            // Boundary flags only ever turn true. No method in this class clears them.
            for (int i = lowwerColumnIndex; i < upperColumnIndex; i++)
            {
                boundaryRowGrid[rowIndex, i] = true;
            }
        }

        private void SetBoundaryColumn(int lowwerRowIndex, int upperRowIndex, int ColumnIndex)
        {
            for (int i = lowwerRowIndex; i < upperRowIndex; i++)
            {
                boundaryColumnGrid[i, ColumnIndex] = true;
            }
        }

        private void InitSignRow(int lowwerColumnIndex, int upperColumnIndex, int rowIndex)
        {
            // Clears the crossed flags for one row's edges. The constructor runs this for every
            // row.
            for (int i = lowwerColumnIndex; i < upperColumnIndex; i++)
            {
                signRowGrid[rowIndex, i] = false;
            }
        }

        private void InitSignColumn(int lowwerRowIndex, int upperRowIndex, int ColumnIndex)
        {
            for (int i = lowwerRowIndex; i < upperRowIndex; i++)
            {
                signColumnGrid[i, ColumnIndex] = false;
            }
        }

        private static bool IsValidIsoValue(double isoValue1, double isoValue2, double destIsoValue)
        {
            bool toReturn = false;
            // Returns true when destIsoValue lies strictly between the two values, or equals one
            // of them while they differ. Because && binds tighter than ||, the inequality guard
            // applies only to the equality case. For example, (3, 7, 5) and (3, 7, 3) are true,
            // while (3, 3, 3) and (3, 7, 8) are false. A NaN destIsoValue gives false.
            if ((destIsoValue < isoValue1 && destIsoValue > isoValue2) || (destIsoValue > isoValue1 && destIsoValue < isoValue2) || (destIsoValue == isoValue1 || destIsoValue == isoValue2) && !(isoValue1 == isoValue2))
            {
                toReturn = true;
            }
            return toReturn;
        }
    }
}
