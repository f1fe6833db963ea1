/*
 * Switches the cursor between a software-drawn sprite with a hotspot, the inspector-set image or
 * the system default. The image is used only when the player profile's CustomCursor flag is on.
 * isDefault records whether the default was set last.
 */
using FullInspector;
using UnityEngine;

public class CursorSetter : BaseBehavior 
{
    #region Editable fields
    /// <summary>
    /// Writes straight through to the shared static image, so the value set on any instance is the
    /// one DefaultCursor uses.
    /// </summary>
    [SerializeField] 
    private Texture2D CustomCursorTexture2D
    {
        get => CustomCursorImage;
        set => CustomCursorImage = value;
    }
    #endregion Setters getters
    
    #region Public Fields 
    public static Texture2D CustomCursorImage { get; private set; }

    public static bool isDefault;
    #endregion Public fields
    
    #region Private Fields 
    #endregion Private Fields
	
    // Use this for initialization 
    private void Awake()
    {
        DefaultCursor();
    }
    
    public static void CustomCursor(Sprite cursorTexture, Vector2 pos)
    {
        Cursor.SetCursor(cursorTexture.texture, pos, CursorMode.ForceSoftware);
        isDefault = false;
    }

    public static void DefaultCursor()
    {
        if (PlayerProfile.CustomCursor)
        {
            var cursorImage = CustomCursorImage;
            Cursor.SetCursor(cursorImage, Vector2.zero, CursorMode.Auto);
        }
        else
        {
            // A null texture restores the system cursor.
            Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
        }
        isDefault = true;
    }
}
