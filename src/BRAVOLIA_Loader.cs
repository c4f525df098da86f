using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using UnityEngine;

/// <summary>
/// The loader's running instance: queues assets, starts them by priority within maxLoaders, runs their
/// loaders and ticks every T70L_Routine each frame.
/// </summary>
public class BRAVOLIA_Loader : MonoBehaviour
{
    internal static bool LOG_ENABLE = false;
    internal static List<T70L_Routine> routines = new List<T70L_Routine>();

    static BRAVOLIA_Loader _api;
    static bool decompressing;

    T70L_Config _config;
    List<T70L_Asset> queue = new List<T70L_Asset>();
    List<T70L_AssetUpdater> updaters = new List<T70L_AssetUpdater>();

    /// <summary>
    /// The instance in the scene, else one made on first use.
    /// </summary>
    public static BRAVOLIA_Loader Api
    {
        get
        {
            if (_api == null)
            {
                var go = new GameObject("BRAVOLIA_Loader");
                DontDestroyOnLoad(go);
                go.AddComponent<BRAVOLIA_Loader>();
            }
            return _api;
        }
    }

    public T70L_Config config
    {
        get { return _config; }
    }

    void Awake()
    {
        if (_api != null && _api != this)
        {
            Destroy(this);
            return;
        }
        _api = this;
        SetConfig(new T70L_Config(), false);
    }

    /// <summary>
    /// Puts a config in force; a config already set is kept unless overwrite.
    /// </summary>
    public void SetConfig(T70L_Config config, bool overwrite)
    {
        if (config == null)
        {
            Debug.LogWarning("Config should not be null!");
            return;
        }
        if (_config != null && !overwrite) return;

        if (config.urlConfig == null) config.urlConfig = T70L_AssetUpdater.config;
        _config = config;
        T70L_AssetUpdater.config = config.urlConfig;
        T70L_Loader<byte[], T70L_WWW<byte[]>>.Loader_M = config.maxLoaders;
        T70L_Loader<byte[], T70L_ReadAllBytesAsync>.Loader_M = config.maxLoaders;
    }

    #region Load
    /// <summary>
    /// Queues the asset; it starts on a later frame, so priority and preferLocalContent can still be set.
    /// </summary>
    public static T70L_Asset<T> Load<T>(string assetId, T70L_AssetLocation location)
    {
        var asset = new T70L_Asset<T>(assetId, location);
        T70L_Group.Add(asset);
        Api.queue.Add(asset);
        return asset;
    }

    public static T70L_Asset<T> Load_Web<T>(string url)
    {
        return Load<T>(url, T70L_AssetLocation.Web);
    }

    public static T70L_Asset<T> Load_Resources<T>(string path, Action<T> onComplete, Action<string> onError)
    {
        return Load<T>(path, T70L_AssetLocation.Resources).Set_OnComplete(onComplete).Set_OnError(onError);
    }

    void Update()
    {
        // Highest priority first, the earliest among equals, while fewer than maxLoaders run.
        while (queue.Count > 0 && updaters.Count < config.maxLoaders)
        {
            var next = queue[0];
            foreach (var asset in queue)
            {
                if (asset.priority > next.priority) next = asset;
            }
            queue.Remove(next);

            var updater = new T70L_AssetUpdater(next);
            updaters.Add(updater);
            updater.StartLoad();
        }

        foreach (var updater in updaters.ToArray())
        {
            if (updater.loaderChanged && updater.loader != null)
            {
                updater.loaderChanged = false;
                StartCoroutine(updater.loader.Load());
            }
            if (updater.ended) updaters.Remove(updater);
        }

        // Routines add and remove themselves meanwhile, so a copy is walked.
        foreach (var routine in routines.ToArray())
        {
            if (routine._willStart) routine.StartRoutine();
            else if (!routine._ended) routine.Update();
        }
    }
    #endregion

    #region Utilities
    public static bool IsAbsoluteURL(string id)
    {
        if (string.IsNullOrEmpty(id)) return false;
        return id.StartsWith("http://") || id.StartsWith("https://") || id.StartsWith("file://") || id.StartsWith("jar:") || Path.IsPathRooted(id);
    }

    /// <summary>
    /// A symmetric cipher in place, keyed by the name: the same call encrypts and decrypts.
    /// </summary>
    internal static void Crypt(byte[] data, string key)
    {
        if (data == null || string.IsNullOrEmpty(key))
        {
            Debug.LogWarning("Crypt - data and key should not be null or empty!");
            return;
        }
        var k = Encoding.UTF8.GetBytes(key);
        for (int i = 0; i < data.Length; i++)
        {
            data[i] ^= (byte)(k[i % k.Length] + i * 31);
        }
    }

    internal static bool canDecompress
    {
        get { return !decompressing; }
    }

    /// <summary>
    /// Decompresses the GZip file from into the file to.
    /// </summary>
    internal static void DeCompress(string from, string to)
    {
        decompressing = true;
        try
        {
            using (var input = new GZipStream(File.OpenRead(from), CompressionMode.Decompress))
            using (var output = File.Create(to))
            {
                input.CopyTo(output);
            }
        }
        finally
        {
            decompressing = false;
        }
    }
    #endregion
}
