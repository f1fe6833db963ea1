/*
 * A tutorial hint over a prop: the translated text and, when asked, a button. It sits under the
 * game panel and follows the prop on screen: the prop's position plus a world offset, projected to
 * the screen, plus a screen offset. Its owner destroys it when the prop stops being a target.
 */
using UnityEngine;
using UnityEngine.UI;

public class TutorialTooltip : MonoBehaviour
{
    [SerializeField]
    private Text text;
    [SerializeField]
    private GameObject button;

    private IProps target;
    private Vector3 offset;
    private Vector3 screenOffset;

    public static TutorialTooltip Ctor(IProps target, string textKey, bool showButton, Vector3 offset, Vector3 screenOffset)
    {
        var tooltip = Scene.Instantiate(B.res.prefabs.TutorialTooltip);
        tooltip.SetParent(SceneObj<GamePanel>.SceneInstance);
        tooltip.target = target;
        tooltip.offset = offset;
        tooltip.screenOffset = screenOffset;
        tooltip.text.text = LC.T(textKey);
        tooltip.button.SetActive(showButton);
        tooltip.LateUpdate();
        return tooltip;
    }

    private void LateUpdate()
    {
        // Once the prop's object is destroyed the tooltip keeps its last place.
        if (target)
        {
            transform.position = Camera.main.WorldToScreenPoint(target.Position + offset) + screenOffset;
        }
    }
}
