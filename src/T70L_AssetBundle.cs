/*
 * Turns one asset bundle's bytes into an AssetBundle. It tries a Resources copy named "ab/<hash>"
 * first, then a cache file, then a download. Every source ends in LoadFromBytes, which runs
 * BRAVOLIA_Loader.Crypt when the encrypt flag is set. Downloads are written to the cache, and they
 * are decompressed first when the recompress flag is set. The static mode picks the URL subfolder,
 * the extensions and both flags, so it must be set before bundles start.
 */
using UnityEngine;
using System.IO;

public class T70L_AssetBundle : T70L_Loader<AssetBundle, T70L_AssetBundle> {
	/// <summary>
	/// The low three bits pick the compression subfolder (1, 2 or 3), and bits 8 and 16 add
	/// encryption and recompression; for example LZ4_ENCRYPT_RECOMPRESS is 2|8|16 = 26.
	/// </summary>
	[System.Flags]
	public enum Mode{
		UNC = 1,
		UNC_ENCRYPT = UNC | MODE_ENCRYPT,
		UNC_ENCRYPT_RECOMPRESS = UNC | MODE_ENCRYPT | MODE_RECOMPRESS,

		LZ4 = 2,
		LZ4_ENCRYPT = LZ4 | MODE_ENCRYPT,
		LZ4_ENCRYPT_RECOMPRESS = LZ4 | MODE_ENCRYPT | MODE_RECOMPRESS,

		LZMA = 3,
		LZMA_ENCRYPT = LZMA | MODE_ENCRYPT,
	}

	public const int MODE_ENCRYPT = 8;
	public const int MODE_RECOMPRESS = 16;

	static Mode _mode = Mode.UNC_ENCRYPT;

	private static string _extension;
	private static string _cacheURI;
	private static string _cachePath;

	public string bundleName;
	public string bundleURL;
	public string bundleCacheFileName;

	private static uint total;

	internal T70L_AssetBundle () { }

	/// <summary>
	/// The hash string is the Resources and cache file name and the "?h=" query, so a new hash
	/// gives both a new URL and a new cache file.
	/// </summary>
	public T70L_AssetBundle (string bundleName, Hash128 hash, string path) {
		this.bundleName = bundleName;
		this.bundleCacheFileName = hash.ToString ();
		this.bundleURL = GetBundleURL (path, bundleName, "?h=" + bundleCacheFileName);
	}

	internal static Mode mode {
		get {
			return _mode;
		}
		set {
			if (!Application.isPlaying) {
				return;
			}
			if (value == 0) {
				Debug.LogWarning ("Invalid mode: " + mode + " --> " + value);
				return;
			}
			_mode = value;
		}
	}

	internal static string CachePath {
		get {
			if (!string.IsNullOrEmpty (_cachePath)) {
				return _cachePath;
			}
			// Computed once; the trailing slash matters because GetBundleCachePath appends the
			// file name with no separator.
			_cachePath = Application.temporaryCachePath;
			if (!_cachePath.EndsWith ("/")) {
				_cachePath += "/";
			}
			if (!Directory.Exists (_cachePath)) {
				Directory.CreateDirectory (_cachePath);
			}
			return _cachePath;
		}
	}

	public static string GetCacheExtension (Mode m) {
		// WriteToCache stores decompressed data, so cache names ignore recompression: encrypted
		// modes give ".c" and the others no extension.
		return GetExtension ((m & (Mode)MODE_ENCRYPT) != 0, false);
	}

	public static string GetSubpath (Mode m) {
		// Masks off the flag bits, so 26 & 7 = 2 gives "lz4"; any result outside 1 to 3, such as
		// 0, logs a warning and gives "m".
		m &= (Mode)7;
		if (m == Mode.LZMA) {
			return "lzma";
		}
		else if (m == Mode.LZ4) {
			return "lz4";
		}
		else if (m == Mode.UNC) {
			return "unc";
		}
		else {
			Debug.LogWarning ("Invalid mode : " + m);
			return "m";
		}
	}

	public static string GetExtension (bool encrypt, bool recompress) {
		if (encrypt) {
			if (recompress) {
				return ".z";
			}
			else {
				return ".c";
			}
		}
		else {
			if (recompress) {
				return ".r";
			}
			else {
				return string.Empty;
			}
		}
	}

	public static string GetExtension (Mode m) {
		return GetExtension ((m & (Mode)MODE_ENCRYPT) != 0, (m & (Mode)MODE_RECOMPRESS) != 0);
	}

	public static bool RequireCrypt (Mode m) {
		return (m & (Mode)MODE_ENCRYPT) != 0;
	}

	public static bool RequirePress (Mode m) {
		return (m & (Mode)MODE_RECOMPRESS) != 0;
	}

	internal static bool requireCrypt {
		get {
			return RequireCrypt (mode);
		}
	}

	internal static bool requirePress {
		get {
			return RequirePress (mode);
		}
	}

	/// <summary>
	/// No separator follows basePath, so it must end with "/". With basePath "base/", mode
	/// UNC_ENCRYPT, id "ui" and preventCache "?h=abc", the result is
	/// "base/unc/&lt;platform&gt;/ui.c?h=abc".
	/// </summary>
	public static string GetBundleURL (string basePath, string id, string preventCache) {
		return string.Format ("{0}{1}/{2}/{3}{4}{5}", basePath, GetSubpath(mode), T70L_Unity.PlatformName, id, GetExtension(mode), preventCache);
	}

	internal static string GetBundleStreamingPath (string id, string hash) {
		var path = Application.streamingAssetsPath;
		return ( string.Format ("{0}/ab/{1}{2}", path, hash, GetCacheExtension (mode)));
	}

	internal static string GetBundleCachePath (string hash) {
		return ( string.Format ("{0}{1}{2}", CachePath, hash, GetCacheExtension (mode)));
	}

	internal static bool HasCache (string hash) {
		return File.Exists (GetBundleCachePath (hash));
	}

	// --------------------------------------------------

	protected override bool canStartRoutine { get { return true; } }

	protected override void Start () {
		base.Start ();
		BRAVOLIA_Loader.Load_Resources<byte[]> ("ab/" + bundleCacheFileName, LoadFromBytes, TryOtherMethods);
	}

	internal void TryOtherMethods(string error) {
		if (HasCache (bundleCacheFileName)) {
			new T70L_ReadAllBytesAsync (GetBundleCachePath (bundleCacheFileName), LoadFromBytes);
		}
		else {
			// The callbacks are attached before StartRoutine. The bundle's current onError
			// delegate is passed on, so a failed download reports through what SetOnError gave the
			// bundle.
			new T70L_WWW<byte[]> (bundleURL, false)
					.SetOnError (onError)
					.SetOnComplete (WriteToCache)
					.StartRoutine ();
		}
	}

	internal void WriteToCache (byte[] bytes) {
		var cachePath = GetBundleCachePath (bundleCacheFileName);
		total += (uint)bytes.Length;
		// With recompression the download is stored as ".temp", decompressed into the cache path
		// and then read back. Otherwise the bytes are cached and loaded at once.
		if (RequirePress(mode)) {
			var tempPath = cachePath + ".temp";
			File.WriteAllBytes (tempPath, bytes);
			Decompress (tempPath, cachePath);
		}
		else {
			File.WriteAllBytes (cachePath, bytes);
			LoadFromBytes (bytes);
		}
	}

	internal void Decompress (string tempPath, string path) {
		// While BRAVOLIA_Loader.canDecompress is false, the call retries one frame later, again
		// and again, until it turns true.
		if (BRAVOLIA_Loader.canDecompress) {
			if (BRAVOLIA_Loader.LOG_ENABLE) {
				Debug.Log ((int)(Time.realtimeSinceStartup * 1000) + " Decompress : " + path);
			}
			BRAVOLIA_Loader.DeCompress (tempPath, path);
			File.Delete (tempPath);
			new T70L_ReadAllBytesAsync (path, LoadFromBytes);
		}
		else {
			new T70L_WaitNFrame (1, () => {
				Decompress (tempPath, path);
			});
		}
	}

	internal void LoadFromBytes (byte[] bytes) {

		// Empty input ends the routine with error text, so the base End calls onError instead of
		// onComplete.
		if (bytes == null || bytes.Length == 0) {
			error = "LoadFromBytes error - bytes is null or empty!";
			Debug.LogWarning (error);
			EndRoutine ();
			return;
		}

		// LoadFromMemoryAsync receives this same array, so Crypt has to change the bytes in place.
		if (requireCrypt) {
			BRAVOLIA_Loader.Crypt (bytes, bundleName);
		}

		new T70L_AsyncOperation<AssetBundleCreateRequest> (AssetBundle.LoadFromMemoryAsync (bytes), LoadBundleComplete);
	}

	internal void LoadBundleComplete (AssetBundleCreateRequest req) {
		dataT = req.assetBundle;
		EndRoutine ();
	}
}
