/*
 * Loads a JSON economy config into a lazily created singleton T. The config comes either from a
 * bundled text resource, read at once, or from a URL, with a cached or bundled copy as fallback.
 * Parse fills the shared instance, sets _isReady and fires OnReady. Once _origin records a source,
 * later Parse calls apply nothing. Api can return an unfilled instance while a download is
 * pending, so callers should wait for OnReady or isReady.
 */
using gc;
using System;
using System.IO;
using UnityEngine;


[Serializable]
public class BRAVOLIA_EconomyT<T> : BRAVOLIA_Economy where T : BRAVOLIA_Economy, new()
{
    static T _api;




    public static T Api
    {
        get
        {
            if (_api == null)
            {
                LoadFile();
            }
            return _api;
        }
    }



    /// <summary>
    /// Reading this starts loading if needed. On the remote path it stays false until some copy is
    /// parsed.
    /// </summary>
    public static bool isReady
    {
        get
        {
            if (_api == null) LoadFile();
            return _isReady;
        }
    }


    internal static T LoadFile()
    {
        if (_api != null)
        {
            Debug.LogWarning("API existed! Don't call LoadFile() again!");
            return _api;
        }
        _api = new T();
        string url = _api.configURL;
        string resId = _api.resourceID;
        // With the base class both values are "economy", so the bundled TextAsset is parsed at
        // once and _origin stays None.
        if (url == resId)
        {
            Parse(Resources.Load<TextAsset>(resId).text);
            return _api;
        }
        LoadRemoteConfig(url, resId);
        return _api;
    }



    static bool _isReady = false;
    static ConfigOrigin _origin;
    enum ConfigOrigin
    {
        None,
        Local,
        Embed,
        Remote
    }



    /// <summary>
    /// Seconds to wait for the download before falling back to a cached or bundled copy.
    /// </summary>
    const float CONFIG_TIMEOUT = 5;


    #region lOAD CONFIG=====================================

    /// <summary>
    /// Tries the cached download under temporaryCachePath first, then the bundled resource, and
    /// returns true at once if a source was already applied.
    /// </summary>
    static bool LoadLocalConfig(string resourceId)
    {
        if (_origin != ConfigOrigin.None)
            return true;
        var path = Application.temporaryCachePath + "/" + resourceId;
        Debug.Log(path);
        if (File.Exists(path))
        {
            var text = File.ReadAllText(path);
            if (Parse(text))
            {
                _origin = ConfigOrigin.Local;
                return true;
            }
            return false;
        }

        var filePath = resourceId;
        var data = Resources.Load<TextAsset>(filePath);
        if (data!=null && Parse(data.text))
        {
            _origin = ConfigOrigin.Embed;
            return true;
        }
        return false;
    }

    internal static void WriteToCache(string text, string resourceId)
    {
        var path = Application.temporaryCachePath + "/" + resourceId;
        File.WriteAllText(path, text);
    }

    static void LoadRemoteConfig(string url, string resourceId)
    {
        
        var loader = BRAVOLIA_Loader.Load_Web<string>(url)
        .Set_OnComplete(data =>
        {   
            // Only text that reads as the config is cached, so a broken download keeps the last good
            // copy, also when it arrives after the timeout.
            try { JsonUtility.FromJson<T>(data); } catch (Exception e) { Debug.LogWarning(e); return; }
            WriteToCache(data, resourceId);
            // If a fallback was already applied, Parse skips this text, so the fresh copy only
            // takes effect from the cache on a later load.
            if (Parse(data)) _origin = ConfigOrigin.Remote;
            
        })
        .Set_OnError(e =>
        {
            Debug.Log("Economy.LoadRemoteConfig Error: " + e);
            LoadLocalConfig(resourceId);
        });
        loader.priority = 100;

        // Runs after CONFIG_TIMEOUT and is skipped only if the remote, a local or a bundled copy
        // already set _origin.
        gc.Async.Call(() =>
        {
            if (_origin != ConfigOrigin.None)
                return; // config has been read
            LoadLocalConfig(resourceId);
        }, CONFIG_TIMEOUT);
    }
    #endregion

    /// <summary>
    /// Overwrites the fields of the existing _api in place, so code that already holds Api sees the
    /// new values.
    /// </summary>
    static bool Parse(string content)
    {
        if (_origin != ConfigOrigin.None)
            return true;
        try
        {
            JsonUtility.FromJsonOverwrite(content, _api);
            _isReady = true;
            if (OnReady != null) OnReady();
            return true;
        }
        catch (Exception e)
        {
            Debug.LogWarning(e);
        }
        return false;
    }

    public static Action OnReady;
}



public class BRAVOLIA_Economy
{
    public virtual string configURL { get { return resourceID; } }
    public virtual string resourceID { get { return "economy"; } }
}
