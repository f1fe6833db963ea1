// Stand-in for the Standard Assets image effects (UnityStandardAssets.ImageEffects) the game's
// cameras carry: Grayscale, and ColorCorrectionLookup, which grades colours through a lookup
// texture. Nothing is drawn here; they hold their settings.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
    public class Grayscale : MonoBehaviour
    {
    }

    public class ColorCorrectionLookup : MonoBehaviour
    {
        /// <summary>The path of the texture the lookup was made from; empty for the identity.</summary>
        public string basedOnTempTex = "";

        private Texture2D lookupSource;

        /// <summary>Grades with the identity lookup, which leaves colours as they are.</summary>
        public void SetIdentityLut()
        {
            lookupSource = null;
            basedOnTempTex = "";
        }

        /// <summary>Makes the lookup from a strip texture of colour slices.</summary>
        public void Convert(Texture2D temp2DTex, string path)
        {
            lookupSource = temp2DTex;
            basedOnTempTex = path;
        }
    }
}
