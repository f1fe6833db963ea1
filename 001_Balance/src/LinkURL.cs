/*
 * Opens the feedback address in the system browser.
 */
using UnityEngine;

public class LinkURL : MonoBehaviour
{
    public void OpenLink()
    {
        // The setting is run through localization, so each language can point to its own page.
        Application.OpenURL(LC.T(B.gameSettings.feedbackURL));
    }
}
