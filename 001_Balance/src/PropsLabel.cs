/*
 * Animates a prop's name label. On enable it waits delayTime, turns face-on, grows the start
 * section to a target height over growthTime, then shows the end section and types in the
 * localized name. Ctor sets the text, the optional radial layout and the mirroring. OnDisable
 * restores the folded state so the next enable replays the animation.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

public class PropsLabel : MonoBehaviour
{
    [SerializeField]
    private RectTransform start;
    [SerializeField]
    private RectTransform end;
    [SerializeField]
    private Text text;
    [SerializeField]
    private float minHeight;
    [SerializeField]
    private float delayTime;
    [SerializeField]
    private float growthTime;
    [SerializeField]
    private float timeForText;

    private float startHeight;
    private Vector3 labelLocalScale;
    private float radialFDistance;
    private string propsName;
    private TaskLocatorRadialLayout radial;

    public Text Text { get { return text; } }

    public Coroutine Appearance { get; private set; }

    public void SetText(string textId)
    {
        propsName = LC.T(textId);
    }

    public void Ctor(string textId, TaskLocatorRadialLayout radial = null, bool directionLeft = false, bool directionBottom = false)
    {
        SetText(textId);
        startHeight = start.sizeDelta.y;
        text.text = string.Empty;
        this.radial = radial;
        // A negative axis mirrors the label to the left or downward; OnEnable applies it to the
        // label and to its text.
        labelLocalScale = new Vector3(directionLeft ? -1 : 1, directionBottom ? -1 : 1, 1);
		if (directionBottom)
		{
			var endText = end.GetComponent<VerticalLayoutGroup>();
			endText.padding.bottom = -70;
		}
    }

    private void OnEnable()
    {
        transform.localPosition = Vector3.zero;
        transform.localScale = labelLocalScale;
        text.transform.localScale = labelLocalScale;
        Appearance = StartCoroutine(Animation());
    }

    private void OnDisable()
    {
        // Turned edge-on about Y until Animation faces it forward again after the delay.
        transform.localEulerAngles = Vector3.up * 90;
        end.SetActive(false);
        var size = start.sizeDelta;
        size.y = startHeight;
        start.sizeDelta = size;
        text.text = string.Empty;
    }

    private System.Collections.IEnumerator Animation()
    {
        // Zero-length fades hide the label during the delay and show it at once afterwards.
        gameObject.DOFade(0, 0);
        yield return new WaitForSeconds(delayTime);
        gameObject.DOFade(1, 0);
        transform.localEulerAngles = Vector3.zero;

		// Allocate place for start section (it must be without radial translation).
		if (radial != null) 
		{
			var activeChildren = 0;
			for (var i = 0; i < radial.transform.childCount; i++) 
            {
				if (radial.transform.GetChild (i).gameObject.activeInHierarchy) 
                {
					activeChildren++;
				}
			}

			if (activeChildren > 1) 
            {
				// Circumradius of a regular polygon with side radial.distance and one corner per
				// active child. For example, distance 100 with 4 children gives 100 / (2·sin 45°)
				// ≈ 70.7. With one or no active child the previous value, 0 at first, is kept.
				radialFDistance = radial.distance / (2 * Mathf.Sin(Mathf.PI / activeChildren));
			}
		}

        var time = 0f;
        var height = radialFDistance + minHeight;
        var startSize = start.sizeDelta;
        do
        {
            time += Time.deltaTime;
            // Lerp clamps its factor, so the last step lands on the target height; the do-while
            // runs at least once.
            var size = Mathf.Lerp(startSize.y, height, time / growthTime);
            start.sizeDelta = new Vector2(startSize.x, size);
            yield return null;
        } while (time < growthTime);

        end.SetActive(true);
        yield return text.SmoothText(propsName, timeForText);
    }
}
