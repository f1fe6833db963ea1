// Stand-in for HighlightingSystem (the object-outline effect): Highlighter, the component that
// outlines its object, and HighlightingRenderer, the camera component that draws the outlines.
// Nothing is drawn here; a Highlighter holds the outline it would show.
using UnityEngine;

namespace HighlightingSystem
{
    public class Highlighter : MonoBehaviour
    {
        /// <summary>Whether the object hides the outlines of objects behind it.</summary>
        public bool occluder;

        private bool constantly;
        private Color constantColor = Color.yellow;
        private float transitionTime;

        /// <summary>Shows a steady outline of that colour, fading in over time seconds.</summary>
        public void ConstantOn(Color color, float time = 0.25f)
        {
            constantColor = color;
            constantly = true;
            transitionTime = time;
        }

        /// <summary>Shows the steady outline in its last colour at once.</summary>
        public void ConstantOnImmediate()
        {
            constantly = true;
            transitionTime = 0f;
        }

        /// <summary>Hides the steady outline, fading out over time seconds.</summary>
        public void ConstantOff(float time = 0.25f)
        {
            constantly = false;
            transitionTime = time;
        }

        /// <summary>Picks up the renderers and materials of the object anew after its children
        /// changed: nothing is drawn, so there is nothing to collect.</summary>
        public void ReinitMaterials()
        {
        }
    }

    public class HighlightingRenderer : MonoBehaviour
    {
    }
}
