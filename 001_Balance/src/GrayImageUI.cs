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
        // The original material is captured once (here or in an earlier DoGray), so DoGray can
        // restore it after graying.
        if (defaultMaterial == null)
        {
            defaultMaterial = img.material;
        }
        this.DoGray();
    }

    public void DoGray()
    {
        Image img = base.gameObject.GetComponent<Image>();
        if (img == null)
        {
            return;
        }

        if (defaultMaterial == null)
        {
            defaultMaterial = img.material;
        }

        // The original material is captured before the first change, even if IsGray is set
        // before Start runs.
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
