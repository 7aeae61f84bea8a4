// Stand-in for the Unity engine's LayerMask and the project's layer table (the tag manager's layer names).
using System.Collections.Generic;

namespace UnityEngine
{
    public struct LayerMask
    {
        // Unity's built-in layers, then the user layers this project's code names, in a fixed order.
        static readonly string[] s_Names = new string[32]
        {
            "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "",
            "Map", "MapQG", "Npc", "Player", "SceneRep", "UiModel", "", "",
            "", "", "", "", "", "", "", "",
            "", "", "", "", "", "", "", ""
        };

        int m_Mask;

        public int value { get { return m_Mask; } set { m_Mask = value; } }

        public static implicit operator int(LayerMask mask) { return mask.m_Mask; }
        public static implicit operator LayerMask(int intVal) { LayerMask m; m.m_Mask = intVal; return m; }

        public static int NameToLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName)) return -1;
            for (int i = 0; i < s_Names.Length; i++)
                if (s_Names[i] == layerName) return i;
            return -1;
        }

        public static string LayerToName(int layer)
        {
            if (layer < 0 || layer >= s_Names.Length) return "";
            return s_Names[layer];
        }

        // For the host or a test: names a user layer (8..31), as the project's layer settings would.
        public static void SetLayerName(int layer, string layerName)
        {
            if (layer >= 8 && layer < s_Names.Length) s_Names[layer] = layerName ?? "";
        }
    }
}
