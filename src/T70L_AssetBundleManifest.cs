/*
 * Loads and keeps one AssetBundleManifest per bundle group in a static dictionary, and holds in
 * bundleDict the T70L_AssetBundle objects made for that group. With useCacheManifestAssetBundle
 * set, it reads the cache file or else the Resources copy; otherwise it downloads the manifest
 * bundle and caches it. The bytes are decrypted if required and loaded as an AssetBundle, and its
 * manifest asset is read before the routine ends.
 */
using System.Collections.Generic;
using UnityEngine;
using System.IO;

public partial class T70L_AssetBundleManifest : T70L_Loader<AssetBundleManifest, T70L_AssetBundleManifest> {

	private static readonly Dictionary<string, T70L_AssetBundleManifest> manifestDict = new Dictionary<string, T70L_AssetBundleManifest> ();
	internal string url;
	internal bool localManifest;
	internal string basePath;
	internal string bundleGroup;
	internal Dictionary<string, T70L_AssetBundle> bundleDict = new Dictionary<string, T70L_AssetBundle> ();

	public T70L_AssetBundleManifest (string basePath, string bundleGroup) {
		this.basePath = basePath;
		this.bundleGroup = bundleGroup;
	}

	// --------------------------------------------------

	public static T70L_AssetBundleManifest Get (string basePath, string bundleGroup, bool autoNew) {
		T70L_AssetBundleManifest manifest = null;
		// The key is the group name, or a fixed key when there is none; manifestName falls back to
		// the platform name instead.
		string manifestName = string.IsNullOrEmpty (bundleGroup) ? "$r3_ab_ng" : bundleGroup;
		if (manifestDict.TryGetValue (manifestName, out manifest)) {
			return manifest;
		}

		// A manifest starts once, when it is created. A stored one is returned as it is, keeping
		// its first caller's basePath. With autoNew false and no entry, the result is null.
		if (autoNew) {
			manifest = new T70L_AssetBundleManifest (basePath, bundleGroup);
			manifestDict.Add (manifestName, manifest);
		}

		if (manifest != null) {
			manifest.StartRoutine ();
		}

		return manifest;
	}

	internal string manifestName {
		get {
			if (string.IsNullOrEmpty (bundleGroup)) {
				return T70L_Unity.PlatformName;
			}

			return bundleGroup;
		}
	}

	protected override bool canStartRoutine { get { return true; } }

	protected override void Start () {
		base.Start ();

		// The "?rnd=" value, 0 to 99999, changes the manifest URL from run to run, so caches keyed
		// on the URL do not return an older copy.
		this.url = T70L_AssetBundle.GetBundleURL (basePath, manifestName, "?rnd=" + Random.Range (0, 100000));
		DoLoad ();
	}

	void DoLoad () {
		// In cache mode nothing is downloaded: a missing cache file falls back to Resources, and a
		// missing resource ends with an error.
		if (BRAVOLIA_Loader.Api.config.urlConfig.useCacheManifestAssetBundle) {
			if (T70L_AssetBundle.HasCache (manifestName)) {
				new T70L_ReadAllBytesAsync (T70L_AssetBundle.GetBundleCachePath (manifestName), OnManifestBundleLoaded);
			}else {
				BRAVOLIA_Loader.Load_Resources<byte[]> ("ab/" + manifestName, OnManifestBundleLoaded, OnManifestError);
			}
		}else {
			new T70L_WWW<byte[]> (url, false)
				.SetOnComplete (WriteToCache)
				.SetOnError (OnManifestError)
				.StartRoutine ();
		}
	}
	public static string GetBA (byte[] arr) {
		System.Text.StringBuilder builder = new System.Text.StringBuilder ();
		// At most the first 50 bytes are written as unpadded hex, so {0x0A, 0xFF} becomes "AFF".
		int len = Mathf.Min (arr.Length, 50);
		for (int i = 0; i < len; i++) {
			builder.Append (string.Format ("{0:X}", arr [i]));
		}

		return builder.ToString ();
	}

	static uint total = 0;

	internal void WriteToCache (byte[] bytes) {
		var cachePath = T70L_AssetBundle.GetBundleCachePath (manifestName);
		total = (uint)bytes.Length;
		if (T70L_AssetBundle.requirePress) {
			var tempPath = cachePath + ".temp";
			File.WriteAllBytes (tempPath, bytes);
			Decompress (tempPath, cachePath);
		}
		else {
			File.WriteAllBytes (cachePath, bytes);
			OnManifestBundleLoaded (bytes);
		}
	}

	internal void Decompress (string tempPath, string path) {
		if (BRAVOLIA_Loader.canDecompress) {
			if (BRAVOLIA_Loader.LOG_ENABLE) {
				Debug.Log ((int)(Time.realtimeSinceStartup * 1000) + " Decompress : " + path);
			}
			BRAVOLIA_Loader.DeCompress (tempPath, path);
			File.Delete (tempPath);
			new T70L_ReadAllBytesAsync (path, OnManifestBundleLoaded);
		}
		else {
			new T70L_WaitNFrame (1, () => {
				Decompress (tempPath, path);
			});
		}
	}

	void OnManifestBundleLoaded (byte[] manifestBA) {
		// A recompressed download was decompressed once by WriteToCache; the cache and Resources hold
		// it decompressed, as they hold a bundle.
		byte[] realManifestBA = manifestBA;
		if (T70L_AssetBundle.requireCrypt) {
			BRAVOLIA_Loader.Crypt (realManifestBA, manifestName);
		}

		// This load is synchronous, and a null result ends the routine with an error.
		var ab = AssetBundle.LoadFromMemory (realManifestBA);
		if (ab == null) {
			OnManifestError ("Not an AssetBundle");
			return;
		}
		// "assetbundlemanifest" is the name Unity gives the manifest asset inside a build's
		// manifest bundle.
		new T70L_AsyncOperation<AssetBundleRequest> (ab.LoadAssetAsync<AssetBundleManifest> ("assetbundlemanifest"), OnManifestLoaded);
	}

	void OnManifestError (string error) {
		// Ends the routine with the error, so the loaders waiting on this manifest report it.
		Debug.LogWarning ("ManifestError : " + error + "\n" + url);
		this.error = error;
		EndRoutine ();
	}

	void OnManifestLoaded (AssetBundleRequest req) {
		dataT = (AssetBundleManifest) req.asset;
		// EndRoutine runs before CleanOldCacheFiles, so the waiting loaders get the manifest
		// before that call.
		EndRoutine ();
		CleanOldCacheFiles ();
	}
}
