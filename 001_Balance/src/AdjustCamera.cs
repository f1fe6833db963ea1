/*
 * Sizes the main orthographic camera each frame from a design aspect and a zoom factor, and moves
 * this object within limits when scrolled.
 */
using UnityEngine;

public class AdjustCamera : MonoBehaviour
{
    public float targetWidth = 1024.0f;
    public float targetHeigh = 768.0f;
    public float defaultOrthographicSize = 7.68f;
    public float maxZoom = 1.0f;
    public float minZoom = 1.0f;

    private float zoom = 1.0f;
    private Vector3 scrollPosition = Vector3.zero;
    
    /// <summary>
    /// Design aspect over screen aspect: 1024/768 on a 16:9 screen gives 1.333/1.778 = 0.75, so at
    /// zoom 1 the size becomes 0.75 × 7.68 = 5.76.
    /// </summary>
    public float widthMultiplayer
    {
        get
        {
            float cameraRatio = targetWidth / targetHeigh;
            return cameraRatio / Camera.main.aspect;
        }
    }

    private void Update()
    {
        if (Camera.main != null)
        {
            Camera.main.orthographicSize = zoom * widthMultiplayer*defaultOrthographicSize;
        }
    }

    public void Zoom(float dZ)
    {
        // Subtracting means a positive dZ lowers zoom; with the default bounds of 1 and 1, zoom
        // stays at 1.
        zoom = Mathf.Clamp(zoom - dZ, minZoom, maxZoom);
    }

    public void Scroll(Vector2 r)
    {
        float maximumX = defaultOrthographicSize - Camera.main.orthographicSize;
        float maximumY = (1.0f - zoom) * Camera.main.aspect * Camera.main.orthographicSize;

        scrollPosition = new Vector3(Mathf.Clamp(scrollPosition.x - r.x, -maximumY / zoom, maximumY / zoom), Mathf.Clamp(scrollPosition.y - r.y, -maximumX, maximumX), 0.0f);
        transform.position = scrollPosition;
    }
}
