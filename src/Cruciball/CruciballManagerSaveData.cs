/*
 * A run-scoped save record for the cruciball manager that stores the level and the class under a
 * fixed key.
 */
using Peglin.ClassSystem;
using ToolBox.Serialization;
using UnityEngine;

namespace Cruciball
{
    internal class CruciballManagerSaveData : SaveObjectData
    {
        public static readonly string KEY = "CruciballManager";
        [SerializeField] private int _cruciballLevel;
        /// <summary>
        /// The class is stored as its integer value, and the Class property casts it back.
        /// </summary>
        [SerializeField] private int _class;

        public override string Name => KEY;
        public int CruciballLevel => _cruciballLevel;
        public Class Class => (Class)_class;

        public CruciballManagerSaveData(int level, Class cls) : base(true, DataSerializer.SaveType.RUN)
        {
            _cruciballLevel = level;
            _class = (int)cls;
        }
    }
}
