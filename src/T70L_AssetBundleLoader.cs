/*
 * Loads an asset from an asset bundle named by an id of the form
 * [group:]bundleName[|subAssetName]. Init splits the id. Load waits for the group's shared
 * manifest and checks the bundle's hash in it. It then reuses or starts the T70L_AssetBundle held
 * in that manifest's bundleDict, so loaders asking for one bundle share a single fetch.
 */
using System.Collections;
using UnityEngine;

public class T70L_AssetBundleLoader : T70L_Loader
{
    private string bundleGroup;
    private string bundleName;
    private string assetName;

    internal override string LoaderName
    {
        get
        {
            return "AssetBundle";
        }
    }

    public override T70L_Loader Init(T70L_Asset asset, string basePath)
    {
        var bundleId = asset.assetId;

        // Only the first ":" splits the id, and only the group is trimmed. For example
        // "ui:Menu|Icon" gives group "ui", assetName "Icon" and bundleName "menu".
        var index = bundleId.IndexOf(":");

        if (index != -1)
        {
            bundleGroup = bundleId.Substring(0, index).Trim();
            bundleId = bundleId.Substring(index + 1);
        }

        index = bundleId.IndexOf("|");

        if (index != -1)
        {
            assetName = bundleId.Substring(index + 1);
            bundleId = bundleId.Substring(0, index);
        }

        bundleName = bundleId.ToLower();

        // An empty name only logs a warning, and Init still completes.
        if (string.IsNullOrEmpty(bundleName))
        {
            Debug.LogWarning("Invalid AssetBundle id, should in format [group:]bundleName[|subAssetName] <" + asset.url + ">");
        }

        return base.Init(asset, basePath);
    }

    /// <summary>
    /// Waits for the group's manifest, then for the bundle that it lists under bundleName, made and
    /// started once per manifest; gives the sub-asset assetName as typeT, or the bundle when none is named.
    /// </summary>
    internal override IEnumerator Load()
    {
        var manifest = T70L_AssetBundleManifest.Get(asset.basePath, bundleGroup, true);
        // The manifest is itself a CustomYieldInstruction, so this resumes only once its routine
        // has ended.
        yield return manifest;

        if (manifest.dataT == null)
        {
            OnManifestError(manifest.error);
            yield break;
        }

        var hash = manifest.dataT.GetAssetBundleHash(bundleName);
        if (!hash.isValid)
        {
            TriggerError(true, "AssetBundle <" + bundleName + "> is not in the manifest <" + manifest.manifestName + ">\n" + asset);
            yield break;
        }

        T70L_AssetBundle bundle;
        // The bundle is added to bundleDict before it starts, so a second loader for the same name
        // waits on this instance instead of fetching it again.
        if (!manifest.bundleDict.TryGetValue(bundleName, out bundle))
        {
            bundle = new T70L_AssetBundle(bundleName, hash, asset.basePath);
            // Storing the error on the bundle is what lets the wait loop below stop for a bundle
            // whose download failed.
            bundle.SetOnError(error => bundle.error = error);
            manifest.bundleDict.Add(bundleName, bundle);
            bundle.StartRoutine();
        }

        // A bundle whose download failed never ends, so its error is waited for too.
        while (!bundle.isDone && string.IsNullOrEmpty(bundle.error))
        {
            yield return null;
        }

        var ab = bundle.dataT;
        if (ab == null)
        {
            TriggerError(false, "Load AssetBundle error <" + bundle.error + ">\n" + bundle.bundleURL + "\n" + asset);
            yield break;
        }

        if (string.IsNullOrEmpty(assetName))
        {
            TriggerComplete(ab);
            yield break;
        }

        //for string and byte[], we actually load TextAsset!
        var type = asset.typeT;
        var loadType = type == typeof(string) || type == typeof(byte[]) ? typeof(TextAsset) : type;
        var request = ab.LoadAssetAsync(assetName, loadType);
        yield return request;

        var obj = request.asset;
        if (obj == null)
        {
            TriggerError(true, "Asset <" + assetName + "> is not in AssetBundle <" + bundleName + "> or not of requested type <" + type + ">");
            yield break;
        }

        var textAsset = obj as TextAsset;
        // For string and byte[] the asset was loaded as a TextAsset, so textAsset is not null in
        // those two branches.
        if (type == typeof(string))
        {
            TriggerComplete(textAsset.text);
        }
        else if (type == typeof(byte[]))
        {
            TriggerComplete(textAsset.bytes);
        }
        else
        {
            TriggerComplete(obj);
        }
    }

    internal void OnManifestError(string error)
    {
        // A URL is present only when a WWW was attached to the asset, as T70L_WebLoader.Init does;
        // otherwise null is printed.
        var www = asset != null ? asset.www : null;
        var url = www != null ? www.url : null;
        TriggerError(false, "Load Manifest error <" + error + ">\n" + url + "\n" + asset);
    }
}
