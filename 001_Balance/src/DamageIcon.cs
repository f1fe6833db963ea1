/*
 * Shows a damage icon on the game panel that follows a world object's screen position, fades and
 * drifts in, then fades out and destroys itself once lifeTime has passed.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class DamageIcon : MonoBehaviour
{
    [SerializeField]
    private float     appearTime    = 1;
    [SerializeField]
    private float     disappearTime = 1;
    [SerializeField]
    private float     lifeTime      = 1;
    [SerializeField]
    private Vector3   moveTarget;

    private GameObject parent;
    private Image      image;
    
    private void Awake()
    {
        image = GetComponentInChildren<Image>();
        // Vector3.one widened to Vector4 has w = 0, so the multiplication keeps RGB and zeroes
        // alpha, and the icon starts invisible before fading in.
        image.color = image.color * (Vector4)Vector3.one;
        StartCoroutine(Appearance());
    }

    public static DamageIcon New(GameObject parent)
    {
        DamageIcon ret = Instantiate(B.res.prefabs.DamageIcon.asset);
        ret.parent = parent;
		ret.SetParent(SceneObj<GamePanel>.SceneInstance);
	    // Being the first sibling draws it behind the panel's other children.
	    ret.transform.SetAsFirstSibling();
        ret.transform.ResetPosition();
        ret.transform.ResetRotation();

        return ret;
    }

    private void Update()
    {
        // parent is assigned by New right after Instantiate, and the icon tracks its projection
        // every frame.
        transform.position = Camera.main.WorldToScreenPoint(parent.transform.position);
    }

    private IEnumerator Appearance()
    {
        image.DOFade(endValue: 1f, duration: appearTime);
        image.transform.DOLocalMove(endValue: moveTarget, duration: appearTime);

        // For example, with lifeTime 3 and disappearTime 1, the fade-out starts at 2 seconds and
        // the object is destroyed at 3.
        yield return new WaitForSeconds(lifeTime - disappearTime);

        image.DOFade(endValue: 0f, duration: disappearTime);

        Destroy(obj: gameObject, t: disappearTime);
    }
}
