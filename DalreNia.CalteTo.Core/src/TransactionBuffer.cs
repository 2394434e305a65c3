using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace DalreNia.CalteTo.Core
{
    /// <summary>
    /// Holds the edits of a feature source transaction until they are committed: the features to
    /// add and to edit (keyed by feature id), the ids to delete, and the column changes.
    /// </summary>
    /// <remarks>
    /// Edits of one feature are merged: editing a feature added in the same transaction replaces
    /// the added one, deleting it drops the add, and deleting an edited feature drops the edit.
    /// </remarks>
    [Serializable]
    public class TransactionBuffer
    {
        private Dictionary<string, Feature> addBuffer;
        private Dictionary<string, Feature> editBuffer;
        private Collection<string> deleteBuffer;
        private Collection<FeatureSourceColumn> addColumnBuffer;
        private Collection<string> deleteColumnBuffer;
        private Dictionary<string, FeatureSourceColumn> updateColumnBuffer;

        public TransactionBuffer()
        {
            addBuffer = new Dictionary<string, Feature>();
            editBuffer = new Dictionary<string, Feature>();
            deleteBuffer = new Collection<string>();
            addColumnBuffer = new Collection<FeatureSourceColumn>();
            deleteColumnBuffer = new Collection<string>();
            updateColumnBuffer = new Dictionary<string, FeatureSourceColumn>();
        }

        /// <summary>
        /// Gets the features to add, keyed by feature id.
        /// </summary>
        public Dictionary<string, Feature> AddBuffer
        {
            get { return addBuffer; }
        }

        /// <summary>
        /// Gets the edited features, keyed by feature id.
        /// </summary>
        public Dictionary<string, Feature> EditBuffer
        {
            get { return editBuffer; }
        }

        /// <summary>
        /// Gets the ids of the features to delete.
        /// </summary>
        public Collection<string> DeleteBuffer
        {
            get { return deleteBuffer; }
        }

        /// <summary>
        /// Gets the columns to add.
        /// </summary>
        public Collection<FeatureSourceColumn> AddColumnBuffer
        {
            get { return addColumnBuffer; }
        }

        /// <summary>
        /// Gets the names of the columns to delete.
        /// </summary>
        public Collection<string> DeleteColumnBuffer
        {
            get { return deleteColumnBuffer; }
        }

        /// <summary>
        /// Gets the new definitions of columns, keyed by the name of the column they replace.
        /// </summary>
        public Dictionary<string, FeatureSourceColumn> UpdateColumnBuffer
        {
            get { return updateColumnBuffer; }
        }

        /// <summary>
        /// Adds a feature. A second add with the same id throws ArgumentException.
        /// </summary>
        public void AddFeature(Feature feature)
        {
            addBuffer.Add(feature.Id, feature);
        }

        public void EditFeature(Feature feature)
        {
            if (addBuffer.ContainsKey(feature.Id))
            {
                addBuffer[feature.Id] = feature;
            }
            else
            {
                editBuffer[feature.Id] = feature;
            }
        }

        public void DeleteFeature(string id)
        {
            if (!addBuffer.Remove(id))
            {
                editBuffer.Remove(id);
                if (!deleteBuffer.Contains(id))
                {
                    deleteBuffer.Add(id);
                }
            }
        }

        public void AddColumn(FeatureSourceColumn featureSourceColumn)
        {
            addColumnBuffer.Add(featureSourceColumn);
        }

        public void DeleteColumn(string columnName)
        {
            if (!deleteColumnBuffer.Contains(columnName))
            {
                deleteColumnBuffer.Add(columnName);
            }
        }

        public void UpdateColumn(string columnName, FeatureSourceColumn newFeatureSourceColumn)
        {
            updateColumnBuffer[columnName] = newFeatureSourceColumn;
        }

        /// <summary>
        /// Empties every buffer.
        /// </summary>
        public void Clear()
        {
            addBuffer.Clear();
            editBuffer.Clear();
            deleteBuffer.Clear();
            addColumnBuffer.Clear();
            deleteColumnBuffer.Clear();
            updateColumnBuffer.Clear();
        }
    }
}
