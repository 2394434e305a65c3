/*
 * Carries one step of a shape file rebuild to a handler: the record count, the current record and
 * its index, the start time and the file path, all fixed at construction. Only Cancel can change,
 * so a handler's answer goes back through this same instance.
 */
using System;
using System.Reflection;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Raised for each record while a shape file is rebuilt. Setting Cancel stops the run.
    /// </summary>
    [Serializable]
    public class RebuildingIndexShapeFileFeatureSourceEventArgs : EventArgs
    {
        [Obfuscation(Exclude = true)]
        private int recordCount;
        [Obfuscation(Exclude = true)]
        private int currentRecordIndex;
        [Obfuscation(Exclude = true)]
        private Feature currentFeature;
        [Obfuscation(Exclude = true)]
        private DateTime startProcessTime;
        [Obfuscation(Exclude = true)]
        private bool cancel;
        [Obfuscation(Exclude = true)]
        private string shapePathFilename;

        /// <summary>
        /// Stores each value as given, without checks; the cancel argument sets the starting value
        /// of Cancel.
        /// </summary>
        public RebuildingIndexShapeFileFeatureSourceEventArgs(int recordCount, int currentRecordIndex, Feature currentFeature, DateTime startProcessTime, bool cancel, string shapePathFilename)
        {
            this.recordCount = recordCount;
            this.currentRecordIndex = currentRecordIndex;
            this.currentFeature = currentFeature;
            this.startProcessTime = startProcessTime;
            this.cancel = cancel;
            this.shapePathFilename = shapePathFilename;
        }

        /// <summary>
        /// The number of records to go through.
        /// </summary>
        public int RecordCount
        {
            get { return recordCount; }
        }

        /// <summary>
        /// The number of the current record, from 1.
        /// </summary>
        public int CurrentRecordIndex
        {
            get { return currentRecordIndex; }
        }

        /// <summary>
        /// The feature of the current record, as passed in.
        /// </summary>
        public Feature CurrentFeature
        {
            get { return currentFeature; }
        }

        /// <summary>
        /// Set by whoever raises the event; it is not taken from the clock here.
        /// </summary>
        public DateTime StartProcessTime
        {
            get { return startProcessTime; }
        }

        public bool Cancel
        {
            get { return cancel; }
            set { cancel = value; }
        }

        /// <summary>
        /// The path exactly as it was passed to the constructor.
        /// </summary>
        public string ShapePathFilename
        {
            get { return shapePathFilename; }
        }
    }
}
