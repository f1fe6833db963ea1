/*
 * Loads an image by url into a sprite and keeps a copy of the downloaded bytes in a cache folder,
 * with the url's GetMD5AsHex as the file name. UpdateSprite starts a coroutine on the given
 * behaviour. That coroutine creates a CachedWebTexture, waits for LoadCachedUrl to fill result,
 * then builds the sprite. A cached file is read first, and a missing or failing one falls back to
 * the network. Only a successful download is written to the cache. ResetCache deletes one entry so
 * the next load downloads again.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using System.IO;

public class CachedWebTexture
{
    /// <summary>
    /// Stays null if the url is rejected; otherwise holds the last request, cached or remote.
    /// </summary>
    public WWW result;

    public static void ResetCache(string url)
    {
        var file = GetFileName(url);
        if (File.Exists(file))
        {
            File.Delete(file);
        }
    }

    private static string GetFileName(string url)
    {
        var cacheFolder = Path.Combine(Application.temporaryCachePath, "cachedUrls");
        // Runs on every call and does nothing when the folder already exists.
        Directory.CreateDirectory(cacheFolder);
        return Path.Combine(cacheFolder, url.GetMD5AsHex());
    }

    private IEnumerator LoadCachedUrl(string url)
    {
        if (!System.Uri.IsWellFormedUriString(url, System.UriKind.RelativeOrAbsolute) || string.IsNullOrEmpty(url))
        {
            LogModule<LogModuleConfigs.Global>.e("Failed url: {0}", url);
            yield break;
        }

        string file = GetFileName(url);
        string fileUrl = "file://" + file;

        if (File.Exists(file))
        {
            result = new WWW(fileUrl);
            yield return result;

            if (string.IsNullOrEmpty(result.error))
            {
                yield break;
            }

            // A failing cached file is not deleted here; once the download below succeeds, its
            // bytes overwrite that file.
            LogModule<LogModuleConfigs.Global>.e("[LoadCachedUrl] load error: {0}", result.error);
        }

        result = new WWW(url);
        yield return result;

        if (!string.IsNullOrEmpty(result.error))
        {
            LogModule<LogModuleConfigs.Global>.e("[LoadCachedUrl] load error: {0}", result.error);
            yield break;
        }

        using (FileStream writer = new FileStream(file, FileMode.Create))
        {
            writer.Write(result.bytes, 0, result.bytes.Length);
        }
    }

    public static void UpdateSpriteFromCachedUrl(SpriteRenderer render, CachedWebTexture url)
    {
        var tex = url.result;
        // A null result or an error leaves the current sprite unchanged.
        if (tex == null || !string.IsNullOrEmpty(tex.error))
        {
            return;
        }

        var texture = tex.textureNonReadable;
        if (texture == null)
        {
            return;
        }
        // The sprite covers the whole texture, with its pivot at the centre.
        render.sprite = Sprite.Create(texture, new Rect(0.0f, 0.0f, texture.width, texture.height), new Vector2(0.5f, 0.5f));
    }

    public static void UpdateImageFromCachedUrl(Image render, CachedWebTexture url)
    {
        var tex = url.result;
        if (tex == null || !string.IsNullOrEmpty(tex.error))
        {
            return;
        }

        var texture = tex.textureNonReadable;
        if (texture == null)
        {
            return;
        }
        render.sprite = Sprite.Create(texture, new Rect(0.0f, 0.0f, texture.width, texture.height), new Vector2(0.5f, 0.5f));
    }

    private static IEnumerator UpdateSpriteRoutine(MonoBehaviour behaviour, SpriteRenderer render, string url)
    {
        var imageNormal = new CachedWebTexture();
        // Starting the inner routine on the same behaviour and yielding it makes this routine wait
        // until the load finishes.
        yield return behaviour.StartCoroutine(imageNormal.LoadCachedUrl(url));
        UpdateSpriteFromCachedUrl(render, imageNormal);
    } 

    private static IEnumerator UpdateImageRoutine(MonoBehaviour behaviour, Image render, string url)
    {
        var imageNormal = new CachedWebTexture();
        yield return behaviour.StartCoroutine(imageNormal.LoadCachedUrl(url));
        UpdateImageFromCachedUrl(render, imageNormal);
    }

    public static void UpdateSprite(MonoBehaviour behaviour, SpriteRenderer render, string url)
    {
        behaviour.StartCoroutine(UpdateSpriteRoutine(behaviour, render, url));
    }

    public static void UpdateSprite(MonoBehaviour behaviour, Image render, string url)
    {
        behaviour.StartCoroutine(UpdateImageRoutine(behaviour, render, url));
    }
}
