/*
 * Resizes a texture in place by nearest-point sampling: every new pixel takes the colour of the
 * source pixel it falls on, so doubling a 2x2 image gives 2x2 blocks of each colour.
 */
using UnityEngine;

namespace ArcticBase.Util.Unity
{
  public static class TextureScale
  {
    public static void Point(Texture2D tex, int newWidth, int newHeight)
    {
      var source = tex.GetPixels();
      var width = tex.width;
      var height = tex.height;
      var result = new Color[newWidth * newHeight];
      for (var y = 0; y < newHeight; y++)
      {
        for (var x = 0; x < newWidth; x++)
        {
          result[y * newWidth + x] = source[y * height / newHeight * width + x * width / newWidth];
        }
      }

      tex.Resize(newWidth, newHeight);
      tex.SetPixels(result);
      tex.Apply();
    }
  }
}
