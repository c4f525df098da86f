/*
 * Shared default base paths for each location. The first GetBasePath call normalizes the paths
 * once, rooting localPath under Application.temporaryCachePath.
 */
using System;
using System.IO;
using UnityEngine;

[Serializable]
public class T70L_URLConfig : T70L_CustomURL
{
	internal bool validated;

	/// <summary>
	/// Example: "C:\a\b " becomes "C:/a/b " and is trimmed to "C:/a/b", then gets "/" appended to
	/// give "C:/a/b/".
	/// </summary>
	string ValidateURL(string url)
	{
		url = url.Replace("\\", "/").Trim();

		return url.EndsWith("/") ? url : (url + "/");
	}

	#region Internal functionality
	/// <summary>
	/// Hides rather than overrides the base method, so callers holding a T70L_CustomURL reference
	/// get the base version without normalization.
	/// </summary>
	public new string GetBasePath(T70L_AssetLocation loc)
	{
		if (!validated)
		{
				// Flagged before the paths are rewritten, so normalization runs once; paths
				// assigned later stay as given.
				validated = true;
				localPath = ValidateURL(Application.temporaryCachePath + "/" + localPath);
			if (!string.IsNullOrEmpty(assetBundlePath))
				assetBundlePath = ValidateURL(assetBundlePath);

			if (!string.IsNullOrEmpty(webPath))
				webPath = ValidateURL(webPath);
		}

		switch (loc)
		{
			case T70L_AssetLocation.Resources:
				return string.Empty;
			case T70L_AssetLocation.Local:
				return localPath;
			case T70L_AssetLocation.Web:
				if (string.IsNullOrEmpty(webPath))
					return string.Empty;
				return webPath;
			case T70L_AssetLocation.StreamingAssets:
				// The streamingAssetPath field is ignored; the base always comes from
				// Application.streamingAssetsPath.
				return Application.streamingAssetsPath + "/";
			case T70L_AssetLocation.AssetBundle:
				if (string.IsNullOrEmpty(assetBundlePath))
				{
					Debug.LogWarning("Default AssetBundle Path not configured, you wont' be able to load AssetBundle from the web");
					return string.Empty;
				}
				return assetBundlePath;
		}

		Debug.LogWarning("Getting BasePath at unsupported location : " + loc);
		return string.Empty;
	}
	#endregion
}
