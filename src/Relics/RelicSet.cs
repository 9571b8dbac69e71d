/*
 * Inspector-edited list of relics, exposed through a getter-only property while the list itself
 * stays mutable. Validation warns when a relic appears twice, and an inspector button empties the
 * list.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using NaughtyAttributes;

namespace Relics
{
    [CreateAssetMenu(fileName = "NewRelicSet", menuName = "Relics/RelicSet")]
    public class RelicSet : ScriptableObject
    {
        [ReorderableList] [SerializeField] private List<Relic> _relics;
        public List<Relic> relics { get { return _relics; } }

        private void OnValidate()
        {
            // For example, [A, B, A] gives 3 items against 2 distinct ones.
            if (relics.Count() != relics.Distinct().Count())
            {
                Debug.LogWarning("Relic Set " + name + " contains duplicate items.");
            }
        }

        [Button]
        void ClearList()
        {
            _relics.Clear();
        }
    }
}
