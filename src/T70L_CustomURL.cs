/*
 * Base paths that override the defaults for one asset, chosen by location. Resources always maps
 * to an empty string, and an unlisted location logs a warning and yields an empty string.
 */
using System;
using UnityEngine;

public class T70L_CustomURL
{
	public string localPath;

	public string webPath;
	public string assetBundlePath;

	/// <summary>
	/// Excluded from serialization, so it does not survive being saved.
	/// </summary>
	[NonSerialized]
	public string streamingAssetPath;

	public bool useCacheManifestAssetBundle;

	public T70L_CustomURL()
	{
	}

	public string GetBasePath(T70L_AssetLocation loc)
	{
		switch(loc)
		{
		case T70L_AssetLocation.Resources:
			return string.Empty;
		case T70L_AssetLocation.Local:
			return localPath;
		case T70L_AssetLocation.Web:
			return webPath;
		case T70L_AssetLocation.StreamingAssets:
			return streamingAssetPath;
		case T70L_AssetLocation.AssetBundle:
			return assetBundlePath;
		}

		Debug.LogWarning("Getting BasePath at unsupported location : " + loc);
		return string.Empty;
	}
}
