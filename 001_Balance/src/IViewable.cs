/*
 * Displayable item with a caption, a short and a full description, and an icon.
 */
using UnityEngine;

public interface IViewable
{
    string Caption { get; }
    string Description { get; }
    string FullDescription { get; }
    Sprite Icon { get; }
}
