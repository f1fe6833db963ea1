// Stand-in for UnityEngine.LayerMask: a 32-bit set of layers, and the layer name table: the
// engine's built-in layers and, as the project's settings would name them, its own layers Walls and
// SeeThrough (the see-through scripts look them up); other project layers are not defined here.
namespace UnityEngine
{
    public struct LayerMask
    {
        private static readonly string[] layerNames =
        {
            "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "",
            "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "",
            "", "", "", "", "", "", "Walls", "SeeThrough",
        };

        private int mask;

        public static implicit operator int(LayerMask layerMask) { return layerMask.mask; }

        public static implicit operator LayerMask(int intVal) { return new LayerMask { mask = intVal }; }

        /// <summary>The index of the named layer, or -1 when no layer has that name.</summary>
        public static int NameToLayer(string layerName)
        {
            return string.IsNullOrEmpty(layerName) ? -1 : System.Array.IndexOf(layerNames, layerName);
        }

        /// <summary>The mask with the bits of the named layers set; unknown names are skipped.</summary>
        public static int GetMask(params string[] layerNames)
        {
            int result = 0;
            foreach (string name in layerNames)
            {
                int layer = NameToLayer(name);
                if (layer != -1)
                    result |= 1 << layer;
            }
            return result;
        }
    }
}
