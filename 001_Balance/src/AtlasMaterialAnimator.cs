/*
 * Plays a texture atlas as a looping flipbook on this object's material. Each frame it advances a
 * fractional frame counter by elapsed time and wraps it into range. It then scales and offsets the
 * texture so that one grid cell fills the surface.
 */
using UnityEngine;

[RequireComponent(typeof(Renderer))]
public class AtlasMaterialAnimator : MonoBehaviour
{

    public float framesPerSecond = 16f;
    public int colsCount = 1;
    public int rowsCount = 1;
    public string textureName = "_MainTex";
    public float currentFrame;

    MeshRenderer meshRenderer;

    public int framesCount
    {
        get
        {
            return colsCount * rowsCount;
        }
    }


    void Start()
    {
        meshRenderer = GetComponent<MeshRenderer>();
    }

    void Update()
    {
        currentFrame += Time.deltaTime * framesPerSecond;
        // Wraps the counter into [0, framesCount), keeping the fraction. Example: with 4 frames,
        // 5.3 becomes 5.3 - 1*4 = 1.3.
        currentFrame -= Mathf.Floor(currentFrame / framesCount) * framesCount;

        int frame = Mathf.FloorToInt(currentFrame);

        float sizeX = 1.0f / colsCount;
        float sizeZ = 1.0f / rowsCount;
        float offX = (frame % colsCount);
        // Rows are counted from the top of the texture. Example: 4 columns, 2 rows, frame 5 gives
        // offX 1 and offZ 2 - 1 - 1 = 0.
        float offZ = (rowsCount - (frame / colsCount) - 1);

        meshRenderer.material.SetTextureScale(textureName, new Vector2(sizeX, sizeZ));
        meshRenderer.material.SetTextureOffset(textureName, new Vector2(sizeX * offX, sizeZ * offZ));
    }
}
