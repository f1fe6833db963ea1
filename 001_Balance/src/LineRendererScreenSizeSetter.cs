/*
 * Each frame rebuilds two lines centred on the origin, one spanning twice the screen width and one
 * twice the height, so they follow resolution changes.
 */
using UnityEngine;
using UnityEngine.UI.Extensions;

public class LineRendererScreenSizeSetter : MonoBehaviour
{
    [SerializeField]
    private UILineRenderer horizontalLineRenderer;
    [SerializeField]
    private UILineRenderer verticalLineRenderer;

    void Update()
    {
        horizontalLineRenderer.Points = new[]
        {
            new Vector2(-Screen.width, 0), 
            new Vector2(Screen.width, 0)
        };
        verticalLineRenderer.Points = new[]
        {
            new Vector2(0, -Screen.height),
            new Vector2(0, Screen.height)
        };
    }
}
