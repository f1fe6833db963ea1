using UnityEngine;
using UnityEngine.UI;

public class GrayImageUI : MonoBehaviour
{
    [SerializeField]
    private bool isGray;
    [SerializeField]
    private Material grayMaterial;

    private Material defaultMaterial;

    public bool IsGray
    {
        get { return isGray; }
        set
        {
            this.isGray = value;
            this.DoGray();
        }
    }

    void Start()
    {
        Image img = base.gameObject.GetComponent<Image>();
        // The original material is captured once here, so DoGray can restore it after graying.
        defaultMaterial = img.material;
        this.DoGray();
    }

    public void DoGray()
    {
        Image img = base.gameObject.GetComponent<Image>();
        if (img == null)
        {
            return;
        }

        // Setting IsGray before Start runs and then clearing it would restore a null material,
        // since defaultMaterial is still unset.
        if (isGray)
        {
            img.material = grayMaterial;
        }
        else
        {
            img.material = defaultMaterial;
        }
    }
}
