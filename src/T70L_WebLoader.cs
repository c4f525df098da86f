/*
 * Loads an asset over the network with WWW and converts the finished response to the requested
 * type. A static T70L_Cache shared by every instance maps a key to the WWW in flight, so loaders
 * for the same asset reuse one request.
 */
using System.Collections;
using UnityEngine;

public class T70L_WebLoader : T70L_Loader
{
    internal static T70L_Cache loading;
    public WWW www;

    internal override string LoaderName
    {
        get
        {
            return ("Web");
        }
    }

    public override T70L_Loader Init(T70L_Asset asset, string basePath)
    {
        base.Init(asset, basePath);

        if (loading == null) loading = new T70L_Cache(null, 0);

        // With a hash, LoadFromCacheOrDownload uses Unity's download cache and the request is
        // keyed by the hash string. Without one, a plain WWW is keyed by the url.
        if (asset.hash128 != null)
        {
            var hash = asset.hash128.Value.ToString();
            www = loading.Get<WWW>(hash);
            if (www == null)
            {
                www = WWW.LoadFromCacheOrDownload(asset.url, asset.hash128.Value);
                loading.Add(hash, www);
            }
        }
        else
        {
            www = loading.Get<WWW>(asset.url);
            if (www == null)
            {
                www = new WWW(asset.url);
                loading.Add(asset.url, www);
            }
        }

        // Storing the request on the asset lets T70L_AssetBundleLoader.OnManifestError include its
        // URL.
        asset.www = www;

        return (this);
    }

    internal override IEnumerator Load()
    {
        var typeT = asset.typeT;

        // The loader waits on the WWW directly, and a request shared with another loader may
        // already be done.
        yield return www;

        if (!string.IsNullOrEmpty(www.error))
        {
            TriggerError(false, www.error);
            yield break;
        }

        if (typeT == typeof(string))
        {
            TriggerComplete(www.text);
            yield break;
        }
        if (typeT == typeof(AudioClip))
        {
            TriggerComplete(www.GetAudioClip());
            yield break;
        }
        if (typeT == typeof(byte[]))
        {
            TriggerComplete(www.bytes);
            yield break;
        }
        if (typeT == typeof(Texture2D))
        {
            TriggerComplete(www.texture);
            yield break;
        }
        if (typeT == typeof(AssetBundle))
        {
            TriggerComplete(www.assetBundle);
            yield break;
        }

        TriggerError(false, "Unsupported load type <" + typeT + "> \n" + asset.url);
    }
}
