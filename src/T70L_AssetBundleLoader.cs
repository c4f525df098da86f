using UnityEngine;

/// <summary>
/// Parses an asset id of the form [group:]bundleName[|subAssetName] into its three parts before the
/// base initialisation runs.
/// </summary>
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

        // Bundle names are lower-cased, so ids differing only in case map to the same bundle.
        bundleName = bundleId.ToLower();

        if (string.IsNullOrEmpty(bundleName))
        {
            Debug.LogWarning("Invalid AssetBundle id, should in format [group:]bundleName[|subAssetName] <" + asset.url + ">");
        }

        return base.Init(asset, basePath);
    }

    internal void OnManifestError(string error)
    {
        var www = asset != null ? asset.www : null;
        var url = www != null ? www.url : null;
        TriggerError(false, "Load Manifest error <" + error + ">\n" + url + "\n" + asset);
    }
}
