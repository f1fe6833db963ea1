/*
 * Speech bubble with a speaker portrait, drawn one sorting order above the current UI layer. It
 * fades in on Start, and on Hide it fades out before destroying itself.
 */
using Balance;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class PersonageSayControl : MonoBehaviour
{
    [SerializeField] protected Transform root;
    [SerializeField] protected Transform personage;
    [SerializeField] protected Text text;
    [SerializeField] protected float appearTime = .1f;
    [SerializeField] protected float disappearTime = .1f;

    private void Awake()
    {
        var c = GetComponent<Canvas>();
        ControlModal.SetCurrentUISortingLayer(c, null);
        c.sortingOrder += 1;
    }

    public void Init(Speech speech)
    {
        var p = Scene.Instantiate(speech.hero.hero.asset);
        p.Activate(personage);

        if (!speech.leftSide)
        {
            // Mirroring the root flips the whole bubble; flipping the text a second time turns it
            // back so it reads normally.
            root.InvertScaleX();
            text.transform.InvertScaleX();
        }

        text.text = speech.message;
        
        root.localPosition = new Vector3(speech.position.x, speech.position.y, root.localPosition.z);
    }

    void Start()
    {
        if (appearTime != 0)
        {
            var cg = GetComponent<CanvasGroup>();
            cg.alpha = 0;
            // SetUpdate(true) runs the fade on unscaled time, so it still plays while the game's
            // time scale is zero.
            cg.DOFade(1f, appearTime).SetUpdate(true);
        }
    }

    public void Hide()
    {
        if (disappearTime != 0)
        {
            var cg = GetComponent<CanvasGroup>();
            cg.DOFade(0, disappearTime).SetUpdate(true);
            Destroy(gameObject, disappearTime);
        }
        else
        {
            Destroy(gameObject);
        }
    }
}
