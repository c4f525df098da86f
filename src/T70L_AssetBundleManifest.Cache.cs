using System.Collections.Generic;
using System.IO;

public partial class T70L_AssetBundleManifest {

	/// <summary>
	/// Removes the cached bundle files (hash-named, with the cache extension) that no loaded manifest
	/// lists; the manifests' own caches and every other file stay.
	/// </summary>
	void CleanOldCacheFiles () {
		var listed = new HashSet<string> ();
		foreach (var manifest in manifestDict.Values) {
			if (manifest.dataT == null) {
				continue;
			}
			foreach (var name in manifest.dataT.GetAllAssetBundles ()) {
				listed.Add (manifest.dataT.GetAssetBundleHash (name).ToString ());
			}
		}

		var extension = T70L_AssetBundle.GetCacheExtension (T70L_AssetBundle.mode);
		foreach (var path in Directory.GetFiles (T70L_AssetBundle.CachePath)) {
			var fileName = Path.GetFileName (path);
			if (!fileName.EndsWith (extension)) {
				continue;
			}
			var hash = fileName.Substring (0, fileName.Length - extension.Length);
			if (IsHash (hash) && !listed.Contains (hash)) {
				File.Delete (path);
			}
		}
	}

	static bool IsHash (string name) {
		if (name.Length != 32) {
			return false;
		}
		foreach (var c in name) {
			if (!System.Uri.IsHexDigit (c)) {
				return false;
			}
		}
		return true;
	}
}
