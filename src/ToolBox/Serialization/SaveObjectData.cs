using System;
using UnityEngine;

namespace ToolBox.Serialization
{
    /// <summary>
    /// One entry of a save file, stored under its Name. Subclasses keep their data in serialized
    /// fields (public or [SerializeField]); Save puts the entry in its store and SaveManager writes
    /// the store to disk.
    /// </summary>
    [Serializable]
    public abstract class SaveObjectData : ISerializable
    {
        [SerializeField] private bool _deleteOnLose;

        /// <summary>
        /// The store the entry belongs to. An entry loaded from a file belongs to that file's store.
        /// </summary>
        [NonSerialized] private DataSerializer.SaveType _saveType;

        protected SaveObjectData(bool deleteOnLose, DataSerializer.SaveType saveType)
        {
            _deleteOnLose = deleteOnLose;
            _saveType = saveType;
        }

        /// <summary>
        /// The key the entry is saved under; saving again under the same key replaces it.
        /// </summary>
        public abstract string Name { get; }

        /// <summary>
        /// Set for data that belongs to a single run.
        /// </summary>
        public bool DeleteOnLose => _deleteOnLose;

        internal DataSerializer.SaveType SaveType
        {
            get => _saveType;
            set => _saveType = value;
        }

        public void Save()
        {
            DataSerializer.Save(this);
        }

        public void Delete()
        {
            DataSerializer.Delete(Name, _saveType);
        }
    }
}
