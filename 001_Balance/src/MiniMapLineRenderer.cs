/*
 * Line renderer of the minimap's contours (zones, buildings, the camera frame): its points come in
 * pairs, each pair one separate segment.
 */
using UnityEngine.UI.Extensions;

public class MiniMapLineRenderer : UILineRenderer
{
}
