// Stand-in for the engine's layer mask (UnityEngine.LayerMask) and the project's layer names.
// The host names the project's user layers with SetLayerName, as the engine's Tags and Layers
// settings do; the names are settings, so a reset of static state keeps them.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct LayerMask
    {
        private static readonly string[] LayerNames = CreateBuiltInNames();

        [SerializeField] private int m_Mask;

        public static implicit operator int(LayerMask mask)
        {
            return mask.m_Mask;
        }

        public static implicit operator LayerMask(int bits)
        {
            LayerMask mask = new LayerMask();
            mask.m_Mask = bits;
            return mask;
        }

        /// <summary>Stand-in only: the project setting that gives layer number its name.</summary>
        public static void SetLayerName(int layer, string name)
        {
            LayerNames[layer] = name ?? "";
        }

        private static int NameToLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName)) return -1;
            return Array.IndexOf(LayerNames, layerName);
        }

        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            if (layerNames == null) return 0;
            foreach (string name in layerNames)
            {
                int layer = NameToLayer(name);
                if (layer >= 0) mask |= 1 << layer;
            }
            return mask;
        }

        private static string[] CreateBuiltInNames()
        {
            string[] names = new string[32];
            for (int i = 0; i < 32; i++) names[i] = "";
            names[0] = "Default";
            names[1] = "TransparentFX";
            names[2] = "Ignore Raycast";
            names[4] = "Water";
            names[5] = "UI";
            return names;
        }
    }
}
