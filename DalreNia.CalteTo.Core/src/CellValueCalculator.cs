/*
 * Worker callback that interpolates one grid cell from its state object, stores a GridCell at the
 * cell centre while holding a lock on the shared Cells array, then counts down cellsToCalculate
 * atomically so the last cell to finish sets Finished; the counter must hold the total cell count
 * before work starts.
 */
using System;
using System.Threading;

namespace DalreNia.CalteTo.Core
{
    internal class CellValueCalculator
    {
        public Int64 cellsToCalculate;
        public void CalculatGridCell(object objStateInfo)
        {
            CalculateGridCellStateInfo stateInfo = objStateInfo as CalculateGridCellStateInfo;

            double value = stateInfo.Model.Interpolate(stateInfo.CellExtent, stateInfo.GridDefinition);

            Monitor.Enter(stateInfo.Cells); 
            stateInfo.Cells[stateInfo.IndexY,stateInfo.IndexX]=new GridCell(stateInfo.CellExtent.GetCenterPoint().X,stateInfo.CellExtent.GetCenterPoint().Y,value);
            Monitor.Exit(stateInfo.Cells);

            if(Interlocked.Decrement(ref cellsToCalculate)==0)
                stateInfo.Finished.Set();
        }
    }
}
