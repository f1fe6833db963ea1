/*
 * Animates an ellipsis by adding one third to an Image's fill every updateTime seconds and
 * wrapping to empty once it exceeds 0.9, so the fill cycles 0, 1/3, 2/3, 1, 0.
 */
using UnityEngine;
using UnityEngine.UI;

public class EllipsisAnimation : MonoBehaviour
{
    [SerializeField]
    private Image image;

    [SerializeField]
    private float updateTime;

    private float time;
    private float ellipseCount = 3;

    private void Update()
    {
        time += Time.deltaTime;
        if (time > updateTime)
        {
            if (image.fillAmount > 0.9f)
            {
                image.fillAmount = 0;
            }
            else
            {
                image.fillAmount += 1 / ellipseCount;
            }
            time = 0;
        }
    }
}
