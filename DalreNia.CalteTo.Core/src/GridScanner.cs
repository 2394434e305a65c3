/*
 * Traces the contour lines of one level through a grid of values and gathers them into a
 * LevelLines result. ScanGrid unpacks its inputs from an object array, calls Scan, and adds any
 * result to a shared list under a lock. Scan runs up to three passes on one FunctionGrid: lines
 * starting on the outer edge, then (only when the grid has no-data values) lines starting at
 * no-data boundaries, then lines starting on interior grid lines. Each pass hands a starting edge
 * to TrackIsoLine, which walks cell to cell, marking the edges it crosses on that shared grid. Any
 * failed trace makes Scan lower the level by 1e-7 and start over.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;

namespace DalreNia.CalteTo.Core
{
    internal class GridScanner
    {
        private const double adjustPrecision = 1.0E-07;

        public GridScanner()
        {
        }

        /// <summary>
        /// Expects obj to be an object[] holding, in this order, the GridCell[,] grid, the level
        /// boxed as a double, the List&lt;LevelLines&gt; that receives results, and the no-data
        /// value boxed as a double. Any other shape throws: a level boxed as the int 10, for
        /// example, fails the unboxing cast to double with an InvalidCastException.
        /// </summary>
        public void ScanGrid(object obj)
        {
            object[] objArray = (object[])obj;
            GridCell[,] gridPoints = (GridCell[,])objArray[0];
            double level = (double)objArray[1];
            List<LevelLines> isoLines = (List<LevelLines>)objArray[2];
            double noDataValue = (double)objArray[3];
            // Scan returns null when no line is found at this level, and then nothing is added to
            // the list.
            LevelLines levelLine = GridScanner.Scan(gridPoints, level, noDataValue);
            if (levelLine != null)
            {
                List<LevelLines> levelLines = isoLines;
                bool flag = false;
                // This Monitor.Enter overload sets flag only once the lock is held, so the finally
                // block calls Exit only when the lock was really taken. Several ScanGrid calls can
                // therefore add to the same isoLines list without their Add calls overlapping.
                try
                {
                    Monitor.Enter(levelLines, ref flag);
                    isoLines.Add(levelLine);
                }
                finally
                {
                    if (flag)
                    {
                        Monitor.Exit(levelLines);
                    }
                }
            }
        }

        /// <summary>
        /// Repeats whole attempts until one succeeds. Each attempt starts a fresh LevelLines and a
        /// fresh FunctionGrid over the same gridPoints, so lines from a failed attempt are dropped.
        /// Only a completed ring pass ends the loop, returning the lines, or null when none were
        /// found. For example, a level of 10.0 whose boundary trace fails is retried at 9.9999999,
        /// then 9.9999998, and so on; LevelValue on the result is the level that finally succeeded.
        /// </summary>
        private static LevelLines Scan(GridCell[,] gridPoints, double level, double noDataValue)
        {
            bool flag = false;
            while (!flag)
            {
                LevelLines levelLine = new LevelLines();
                levelLine.LevelValue = level;
                FunctionGrid functionGrid = new FunctionGrid(gridPoints, noDataValue);
                Collection<Collection<GridCell>> result = GridScanner.ScanBoundary(level, functionGrid);
                // The failure marker from the scan methods is exactly one collection whose first
                // cell has a NaN Value. Any other result counts as success, including an empty one
                // when no line touches the boundary.
                if (result.Count != 1 || !double.IsNaN(result[0][0].Value))
                {
                    foreach (Collection<GridCell> collection in result)
                    {
                        Collection<GridCell> collection1 = collection;
                        levelLine.Lines.Add(collection1);
                    }
                    // The interior-boundary pass runs only when the FunctionGrid reports no-data
                    // values; grids without them go straight from the boundary pass to the ring
                    // pass.
                    if (functionGrid.HasNoDatavalue)
                    {
                        Collection<Collection<GridCell>> collections = GridScanner.ScanInteriorBoundary(level, functionGrid);
                        // A failure here abandons the boundary lines already added to levelLine,
                        // and continue restarts the attempt at the lowered level.
                        if (collections.Count == 1 && double.IsNaN(collections[0][0].Value))
                        {
                            level = level - 1E-07;
                            continue;
                        }
                        else
                        {
                            foreach (Collection<GridCell> collection2 in collections)
                            {
                                Collection<GridCell> collection3 = collection2;
                                levelLine.Lines.Add(collection3);
                            }
                        }
                    }
                    // Runs last, after the boundary passes have marked their edges on the same
                    // FunctionGrid.
                    Collection<Collection<GridCell>> result1 = GridScanner.ScanRing(level, functionGrid);
                    // On failure the level is lowered and the loop repeats, because flag is still
                    // false.
                    if (result1.Count == 1 && double.IsNaN(result1[0][0].Value))
                    {
                        level = level - 1E-07;
                    }
                    else
                    {
                        foreach (Collection<GridCell> collection4 in result1)
                        {
                            Collection<GridCell> collection5 = collection4;
                            levelLine.Lines.Add(collection5);
                        }
                        flag = true;
                        // An attempt that completes with no lines at all yields null, so ScanGrid
                        // adds nothing.
                        if (levelLine.Lines.Count <= 0)
                        {
                            return null;
                        }
                        return levelLine;
                    }
                }
                else
                {
                    // Reached when the boundary pass itself returned the failure marker.
                    level = level - 1E-07;
                }
            }
            return null;
        }

        /// <summary>
        /// Looks for lines that start on interior grid lines. First it checks every horizontal line
        /// i from 1 to RowCount-2, with columns j and j+1 as the ends of each edge, entering the
        /// cell below the line from its Top. Then it checks every vertical line i from 1 to
        /// ColumnCount-2, entering the cell to its right from its Left. The first trace that
        /// returns null discards everything found and returns the failure marker. For a grid with 4
        /// rows and 5 columns, the horizontal scan covers rows 1 and 2 with j from 0 to 3.
        /// </summary>
        private static Collection<Collection<GridCell>> ScanRing(double level, FunctionGrid functionGrid)
        {
            Collection<Collection<GridCell>> collections = new Collection<Collection<GridCell>>();
            for (int i = 1; i < functionGrid.RowCount - 1; i++)
            {
                for (int j = 0; j < functionGrid.ColumnCount - 1; j++)
                {
                    if (functionGrid.PermitEnterRowStart(j, j + 1, i, level, IsoTrackDirection.Top))
                    {
                        functionGrid.SignRow(j, j + 1, i);
                        // The two (row, column) pairs are the ends of the edge; the entry point
                        // lies on the edge between grid points (i, j) and (i, j+1).
                        GridCell enterPoint = functionGrid.GetEnterPoint(level, i, j, i, j + 1);
                        Collection<GridCell> collection = GridScanner.TrackIsoLine(i, j, enterPoint, IsoTrackDirection.Top, functionGrid);
                        if (collection == null)
                        {
                            Collection<Collection<GridCell>> collections1 = new Collection<Collection<GridCell>>();
                            // 0 / 0.0 evaluates to NaN, so this builds the one-collection,
                            // one-cell marker that Scan tests for failure.
                            collections1.Add(new Collection<GridCell>(new GridCell[] { new GridCell(0, 0, 0 / 0.0) }));
                            return collections1;
                        }
                        else
                        {
                            collections.Add(collection);
                        }
                    }
                }
            }
            for (int i = 1; i < functionGrid.ColumnCount - 1; i++)
            {
                for (int j = 0; j < functionGrid.RowCount - 1; j++)
                {
                    if (functionGrid.PermitEnterColumnStart(j, j + 1, i, level, IsoTrackDirection.Left))
                    {
                        functionGrid.SignColumn(j, j + 1, i);
                        GridCell enterPoint = functionGrid.GetEnterPoint(level, j, i, j + 1, i);
                        Collection<GridCell> collection = GridScanner.TrackIsoLine(j, i, enterPoint, IsoTrackDirection.Left, functionGrid);
                        if (collection == null)
                        {
                            Collection<Collection<GridCell>> collections1 = new Collection<Collection<GridCell>>();
                            collections1.Add(new Collection<GridCell>(new GridCell[] { new GridCell(0, 0, 0 / 0.0) }));
                            return collections1;
                        }
                        else
                        {
                            collections.Add(collection);
                        }
                    }
                }
            }
            return collections;
        }

        /// <summary>
        /// Walks the outer edge of the grid in one circuit: column 0 with row index rising, then
        /// row 0 with column index falling, then the last column with row index falling, then the
        /// last row with column index rising. Edges on column 0 and row 0 belong to the cells with
        /// those indices, entered from Left and Top. Edges on the last column or row are the right
        /// or bottom side of the last cell, so the cell index is one less. For example, with
        /// ColumnCount 5, an edge on column 4 is traced from the cell whose top-left column is 3,
        /// entered from Right.
        /// </summary>
        private static Collection<Collection<GridCell>> ScanBoundary(double level, FunctionGrid functionGrid)
        {
            Collection<Collection<GridCell>> collections = new Collection<Collection<GridCell>>();
            int i = 0;
            while (i < functionGrid.RowCount - 1)
            {
                if (functionGrid.PermitEnterColumnStart(i, i + 1, 0, level, IsoTrackDirection.Left))
                {
                    functionGrid.SignColumn(i, i + 1, 0);
                    GridCell enterPoint = functionGrid.GetEnterPoint(level, i, 0, i + 1, 0);
                    Collection<GridCell> collection = GridScanner.TrackIsoLine(i, 0, enterPoint, IsoTrackDirection.Left, functionGrid);
                    if (collection != null)
                    {
                        collections.Add(collection);
                    }
                    else
                    {
                        Collection<Collection<GridCell>> collections1 = new Collection<Collection<GridCell>>();
                        // Same NaN marker as in ScanRing; lines already found in this pass are
                        // dropped.
                        collections1.Add(new Collection<GridCell>(new GridCell[] { new GridCell(0, 0, 0 / 0.0) }));
                        return collections1;
                    }
                }
                i++;
            }
            int j = functionGrid.ColumnCount - 2;
            while (j >= 0)
            {
                if (functionGrid.PermitEnterRowStart(j, j + 1, 0, level, IsoTrackDirection.Top))
                {
                    functionGrid.SignRow(j, j + 1, 0);
                    GridCell gridCell = functionGrid.GetEnterPoint(level, 0, j, 0, j + 1);
                    Collection<GridCell> collection = GridScanner.TrackIsoLine(0, j, gridCell, IsoTrackDirection.Top, functionGrid);
                    if (collection != null)
                    {
                        collections.Add(collection);
                    }
                    else
                    {
                        Collection<Collection<GridCell>> collections1 = new Collection<Collection<GridCell>>();
                        collections1.Add(new Collection<GridCell>(new GridCell[] { new GridCell(0, 0, 0 / 0.0) }));
                        return collections1;
                    }
                }
                j--;
            }
            int k = functionGrid.RowCount - 2;
            while (k >= 0)
            {
                if (functionGrid.PermitEnterColumnStart(k, k + 1, functionGrid.ColumnCount - 1, level, IsoTrackDirection.Right))
                {
                    functionGrid.SignColumn(k, k + 1, functionGrid.ColumnCount - 1);
                    GridCell gridCell = functionGrid.GetEnterPoint(level, k, functionGrid.ColumnCount - 1, k + 1, functionGrid.ColumnCount - 1);
                    Collection<GridCell> collection = GridScanner.TrackIsoLine(k, functionGrid.ColumnCount - 2, gridCell, IsoTrackDirection.Right, functionGrid);
                    if (collection != null)
                    {
                        collections.Add(collection);
                    }
                    else
                    {
                        Collection<Collection<GridCell>> collections1 = new Collection<Collection<GridCell>>();
                        collections1.Add(new Collection<GridCell>(new GridCell[] { new GridCell(0, 0, 0 / 0.0) }));
                        return collections1;
                    }
                }
                k--;
            }
            int l = 0;
            while (l < functionGrid.ColumnCount - 1)
            {
                if (functionGrid.PermitEnterRowStart(l, l + 1, functionGrid.RowCount - 1, level, IsoTrackDirection.Bottom))
                {
                    functionGrid.SignRow(l, l + 1, functionGrid.RowCount - 1);
                    GridCell gridCell = functionGrid.GetEnterPoint(level, functionGrid.RowCount - 1, l, functionGrid.RowCount - 1, l + 1);
                    Collection<GridCell> collection = GridScanner.TrackIsoLine(functionGrid.RowCount - 2, l, gridCell, IsoTrackDirection.Bottom, functionGrid);
                    if (collection != null)
                    {
                        collections.Add(collection);
                    }
                    else
                    {
                        Collection<Collection<GridCell>> collections1 = new Collection<Collection<GridCell>>();
                        collections1.Add(new Collection<GridCell>(new GridCell[] { new GridCell(0, 0, 0 / 0.0) }));
                        return collections1;
                    }
                }
                l++;
            }
            return collections;
        }

        /// <summary>
        /// Works like ScanRing, but uses the OnlyBoundary permit checks and tries both sides of
        /// each interior edge. For a horizontal line i, it first tries entering the cell below from
        /// Top (top-left row i), else the cell above from Bottom (top-left row i-1). For a vertical
        /// line i, it tries the cell to the right from Left (column i), else the cell to the left
        /// from Right (column i-1). The else-if lets at most one trace start per edge in this pass.
        /// </summary>
        private static Collection<Collection<GridCell>> ScanInteriorBoundary(double level, FunctionGrid functionGrid)
        {
            Collection<Collection<GridCell>> collections = new Collection<Collection<GridCell>>();
            for (int i = 1; i < functionGrid.RowCount - 1; i++)
            {
                for (int j = 0; j < functionGrid.ColumnCount - 1; j++)
                {
                    if (functionGrid.PermitEnterRowStartOnlyBoundary(j, j + 1, i, level, IsoTrackDirection.Top))
                    {
                        functionGrid.SignRow(j, j + 1, i);
                        GridCell enterPoint = functionGrid.GetEnterPoint(level, i, j, i, j + 1);
                        Collection<GridCell> collection = GridScanner.TrackIsoLine(i, j, enterPoint, IsoTrackDirection.Top, functionGrid);
                        if (collection == null)
                        {
                            Collection<Collection<GridCell>> collections1 = new Collection<Collection<GridCell>>();
                            collections1.Add(new Collection<GridCell>(new GridCell[] { new GridCell(0, 0, 0 / 0.0) }));
                            return collections1;
                        }
                        else
                        {
                            collections.Add(collection);
                        }
                    }
                    else if (functionGrid.PermitEnterRowStartOnlyBoundary(j, j + 1, i, level, IsoTrackDirection.Bottom))
                    {
                        functionGrid.SignRow(j, j + 1, i);
                        GridCell enterPoint = functionGrid.GetEnterPoint(level, i, j, i, j + 1);
                        // Entering from Bottom means the edge is the lower side of the cell above,
                        // hence the row index i - 1.
                        Collection<GridCell> collection = GridScanner.TrackIsoLine(i - 1, j, enterPoint, IsoTrackDirection.Bottom, functionGrid);
                        if (collection == null)
                        {
                            Collection<Collection<GridCell>> collections1 = new Collection<Collection<GridCell>>();
                            collections1.Add(new Collection<GridCell>(new GridCell[] { new GridCell(0, 0, 0 / 0.0) }));
                            return collections1;
                        }
                        else
                        {
                            collections.Add(collection);
                        }
                    }
                }
            }
            for (int i = 1; i < functionGrid.ColumnCount - 1; i++)
            {
                for (int j = 0; j < functionGrid.RowCount - 1; j++)
                {
                    if (functionGrid.PermitEnterColumnStartOnlyBoundary(j, j + 1, i, level, IsoTrackDirection.Left))
                    {
                        functionGrid.SignColumn(j, j + 1, i);
                        GridCell enterPoint = functionGrid.GetEnterPoint(level, j, i, j + 1, i);
                        Collection<GridCell> collection = GridScanner.TrackIsoLine(j, i, enterPoint, IsoTrackDirection.Left, functionGrid);
                        if (collection == null)
                        {
                            Collection<Collection<GridCell>> collections1 = new Collection<Collection<GridCell>>();
                            collections1.Add(new Collection<GridCell>(new GridCell[] { new GridCell(0, 0, 0 / 0.0) }));
                            return collections1;
                        }
                        else
                        {
                            collections.Add(collection);
                        }
                    }
                    else if (functionGrid.PermitEnterColumnStartOnlyBoundary(j, j + 1, i, level, IsoTrackDirection.Right))
                    {
                        functionGrid.SignColumn(j, j + 1, i);
                        GridCell enterPoint = functionGrid.GetEnterPoint(level, j, i, j + 1, i);
                        Collection<GridCell> collection = GridScanner.TrackIsoLine(j, i - 1, enterPoint, IsoTrackDirection.Right, functionGrid);
                        if (collection == null)
                        {
                            Collection<Collection<GridCell>> collections1 = new Collection<Collection<GridCell>>();
                            collections1.Add(new Collection<GridCell>(new GridCell[] { new GridCell(0, 0, 0 / 0.0) }));
                            return collections1;
                        }
                        else
                        {
                            collections.Add(collection);
                        }
                    }
                }
            }
            return collections;
        }

        /// <summary>
        /// Follows one line from enterPoint, starting in the cell whose top-left grid index is
        /// (leftTopGridIndexX, leftTopGridIndexY), with X as the row and Y as the column. At each
        /// step, ExitSelector picks the side through which the line leaves the current cell, given
        /// the side it entered by, and the crossing on that side is computed. If that edge may be
        /// continued, it is marked and the walk moves to the neighbour: Left to column Y-1, Top to
        /// row X-1, Right to column Y+1, Bottom to row X+1. The side leaving one cell is the side
        /// entered in the next, so enterDirection flips. Death returns null.
        /// </summary>
        private static Collection<GridCell> TrackIsoLine(int leftTopGridIndexX, int leftTopGridIndexY, GridCell enterPoint, IsoTrackDirection enterDirection, FunctionGrid functionGrid)
        {
            Collection<GridCell> gridCells = new Collection<GridCell>();
            bool flag = true;
            IsoIndexRectangle isoIndexRect = functionGrid.GetIsoIndexRect(leftTopGridIndexX, leftTopGridIndexY);
            // The first entry point's Value is kept as the level for every later GetEnterPoint
            // call.
            double value = enterPoint.Value;
            // gridCell always holds the last point added to the line; it is passed to
            // GetEnterPoint and restored into enterPoint whenever GetEnterPoint returns null.
            GridCell gridCell = enterPoint;
            gridCells.Add(enterPoint);
            while (flag)
            {
                // A fresh ExitSelector is made for each cell, and CheckExit reads the cell's
                // values from GetIsoValueRectangle.
                ExitSelector exitSelector = new ExitSelector();
                IsoTrackDirection array = exitSelector.CheckExit(isoIndexRect.GetIsoValueRectangle(), enterDirection, enterPoint.Value);
                switch (array)
                {
                    case IsoTrackDirection.Left:
                        {
                            enterDirection = IsoTrackDirection.Right;
                            enterPoint = functionGrid.GetEnterPoint(value, isoIndexRect.IndexTopLeft, isoIndexRect.IndexLeftBottom, gridCell);
                            // The exit point is computed before this check. When continuation is
                            // refused, the loop stops, but the point found on that closing edge is
                            // still appended below, so the line ends on that edge.
                            if (!functionGrid.PermitEnterColumnContinue(isoIndexRect.IndexTopLeft.X, isoIndexRect.IndexLeftBottom.X, isoIndexRect.IndexTopLeft.Y))
                            {
                                flag = false;
                            }
                            else
                            {
                                functionGrid.SignColumn(isoIndexRect.IndexTopLeft.X, isoIndexRect.IndexLeftBottom.X, isoIndexRect.IndexTopLeft.Y);
                                // Leaving through the left side keeps the row and steps one column
                                // left.
                                isoIndexRect = functionGrid.GetIsoIndexRect(isoIndexRect.IndexTopLeft.X, isoIndexRect.IndexTopLeft.Y - 1);
                            }
                            break;
                        }
                    case IsoTrackDirection.Top:
                        {
                            enterDirection = IsoTrackDirection.Bottom;
                            enterPoint = functionGrid.GetEnterPoint(value, isoIndexRect.IndexTopLeft, isoIndexRect.IndexRightTop, gridCell);
                            if (!functionGrid.PermitEnterRowContinue(isoIndexRect.IndexTopLeft.Y, isoIndexRect.IndexRightTop.Y, isoIndexRect.IndexTopLeft.X))
                            {
                                flag = false;
                            }
                            else
                            {
                                functionGrid.SignRow(isoIndexRect.IndexTopLeft.Y, isoIndexRect.IndexRightTop.Y, isoIndexRect.IndexTopLeft.X);
                                isoIndexRect = functionGrid.GetIsoIndexRect(isoIndexRect.IndexTopLeft.X - 1, isoIndexRect.IndexTopLeft.Y);
                            }
                            break;
                        }
                    case IsoTrackDirection.Right:
                        {
                            enterDirection = IsoTrackDirection.Left;
                            enterPoint = functionGrid.GetEnterPoint(value, isoIndexRect.IndexRightTop, isoIndexRect.IndexBottomRight, gridCell);
                            if (!functionGrid.PermitEnterColumnContinue(isoIndexRect.IndexRightTop.X, isoIndexRect.IndexBottomRight.X, isoIndexRect.IndexRightTop.Y))
                            {
                                flag = false;
                            }
                            else
                            {
                                functionGrid.SignColumn(isoIndexRect.IndexRightTop.X, isoIndexRect.IndexBottomRight.X, isoIndexRect.IndexRightTop.Y);
                                isoIndexRect = functionGrid.GetIsoIndexRect(isoIndexRect.IndexTopLeft.X, isoIndexRect.IndexTopLeft.Y + 1);
                            }
                            break;
                        }
                    case IsoTrackDirection.Bottom:
                        {
                            enterDirection = IsoTrackDirection.Top;
                            enterPoint = functionGrid.GetEnterPoint(value, isoIndexRect.IndexLeftBottom, isoIndexRect.IndexBottomRight, gridCell);
                            if (!functionGrid.PermitEnterRowContinue(isoIndexRect.IndexLeftBottom.Y, isoIndexRect.IndexBottomRight.Y, isoIndexRect.IndexLeftBottom.X))
                            {
                                flag = false;
                            }
                            else
                            {
                                functionGrid.SignRow(isoIndexRect.IndexLeftBottom.Y, isoIndexRect.IndexBottomRight.Y, isoIndexRect.IndexLeftBottom.X);
                                isoIndexRect = functionGrid.GetIsoIndexRect(isoIndexRect.IndexTopLeft.X + 1, isoIndexRect.IndexTopLeft.Y);
                            }
                            break;
                        }
                    case IsoTrackDirection.Death:
                        {
                            return null;
                        }
                }
                // A null crossing adds nothing; enterPoint falls back to the last recorded point,
                // so the next CheckExit still has a value to read.
                if (enterPoint == null)
                {
                    enterPoint = gridCell;
                }
                else
                {
                    gridCells.Add(enterPoint);
                    gridCell = enterPoint;
                }
            }

            // A line holding only its entry point is reported as null, which the callers treat as
            // a failed trace just like Death. This happens, for example, when the first exit is
            // refused and GetEnterPoint yields no point.
            if (gridCells.Count <= 1)
            {
                return null;
            }
            return gridCells;
        }
    }
}
