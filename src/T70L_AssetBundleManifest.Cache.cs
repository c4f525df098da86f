using System.Collections.Generic;
using System.IO;
using UnityEngine;

public partial class T70L_AssetBundleManifest {

	/// <summary>
	/// Removes the cached bundle files (hash-named, with the cache extension) that no manifest lists,
	/// neither one loaded in this run nor one in the cache; the manifests' own caches and every other
	/// file stay.
	/// </summary>
	void CleanOldCacheFiles () {
		var listed = new HashSet<string> ();
		var loaded = new HashSet<string> ();
		foreach (var manifest in manifestDict.Values) {
			if (manifest.dataT != null) {
				AddHashes (listed, manifest.dataT);
				loaded.Add (manifest.manifestName);
			}
		}

		var extension = T70L_AssetBundle.GetCacheExtension (T70L_AssetBundle.mode);
		var bundles = new List<string> ();
		foreach (var path in Directory.GetFiles (T70L_AssetBundle.CachePath)) {
			var fileName = Path.GetFileName (path);
			if (!fileName.EndsWith (extension)) {
				continue;
			}
			var name = fileName.Substring (0, fileName.Length - extension.Length);
			if (IsHash (name)) {
				bundles.Add (name);
			}
			else if (!loaded.Contains (name)) {
				AddHashes (listed, ReadCache (path, name));
			}
		}

		foreach (var hash in bundles) {
			if (!listed.Contains (hash)) {
				File.Delete (T70L_AssetBundle.GetBundleCachePath (hash));
			}
		}
	}

	static void AddHashes (HashSet<string> listed, AssetBundleManifest manifest) {
		if (manifest == null) {
			return;
		}
		foreach (var name in manifest.GetAllAssetBundles ()) {
			listed.Add (manifest.GetAssetBundleHash (name).ToString ());
		}
	}

	/// <summary>
	/// Reads a cached manifest as OnManifestBundleLoaded does; null when the file isn't one.
	/// </summary>
	static AssetBundleManifest ReadCache (string path, string name) {
		var bytes = File.ReadAllBytes (path);
		if (T70L_AssetBundle.requireCrypt) {
			BRAVOLIA_Loader.Crypt (bytes, name);
		}
		var ab = AssetBundle.LoadFromMemory (bytes);
		if (ab == null) {
			return null;
		}
		var manifest = ab.LoadAssetAsync<AssetBundleManifest> ("assetbundlemanifest").asset as AssetBundleManifest;
		// Unloaded, so the group's own load can open this bundle again.
		ab.Unload (false);
		return manifest;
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
