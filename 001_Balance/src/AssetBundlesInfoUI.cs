/*
 * Reporter panel that lists the loaded asset bundles: version, description and the source of each
 * bundle. The text is rebuilt each time the panel is shown.
 */
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public class AssetBundlesInfoUI : MonoBehaviour
{
    [SerializeField] protected Text assetBundlesInfoText;

    private void OnEnable()
    {
        var accessor = AssetBundleAccessor.Instance;
        var sb = new StringBuilder();
        sb.AppendFormat("Version: {0}", accessor.AssetBundlesSourceWithVersion).AppendLine();
        sb.AppendFormat("Description: {0}", accessor.AssetBundlesDescription).AppendLine();

        if (accessor.AssetBundlesSources != null)
        {
            foreach (var source in accessor.AssetBundlesSources)
                sb.AppendFormat("{0}: {1}", source.Key, source.Value).AppendLine();
        }

        assetBundlesInfoText.text = sb.ToString();
    }
}
