/*
 * Exercises T70L_AssetBundle through BRAVOLIA_Loader against a local TestServer: each test builds
 * manifests and bundles in memory, serves or caches them, then loads ids and checks the data, the
 * error text, how many requests the server saw and what the cache folder holds. The bundle mode
 * and the loader config are static, so the constructor sets both before each test, and Dispose
 * puts the mode back after the one test that changes it. Manifests pair a bundle name with a hash,
 * and cached bundles are found by that hash, so each test draws fresh hashes.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using UnityEngine;
using Xunit;

// Bundles are zip files of the engine stand-in, encrypted with BRAVOLIA_Loader.Crypt and served from
// 127.0.0.1 at the paths that T70L_AssetBundle.GetBundleURL names.
public class BundleTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance for each test, so each test gets its own server and file table,
    /// which Dispose shuts down.
    /// </summary>
    readonly TestServer server = new TestServer();

    public BundleTests()
    {
        T70L_AssetBundle.mode = T70L_AssetBundle.Mode.UNC_ENCRYPT;
        Scene.Config(new T70L_Config { urlConfig = new T70L_URLConfig { assetBundlePath = server.Url } });
    }

    public void Dispose()
    {
        T70L_AssetBundle.mode = T70L_AssetBundle.Mode.UNC_ENCRYPT;
        server.Dispose();
    }

    /// <summary>
    /// 32 hex digits from a new Guid, so no earlier test or run can have cached a bundle under the
    /// same hash.
    /// </summary>
    static string NewHash() { return Guid.NewGuid().ToString("N"); }

    /// <summary>
    /// The archive is written out only when the using blocks dispose it, so ToArray has to come
    /// after them or the zip is incomplete.
    /// </summary>
    static byte[] Zip(string entry, string text)
    {
        var data = new MemoryStream();
        using (var zip = new ZipArchive(data, ZipArchiveMode.Create))
        using (var s = zip.CreateEntry(entry).Open())
            s.Write(Encoding.UTF8.GetBytes(text));
        return data.ToArray();
    }

    static byte[] Encrypted(string name, byte[] zip)
    {
        // Crypt changes the array in place and is keyed by the bundle's own name, which is why
        // every Serve call encrypts with the name it serves under.
        BRAVOLIA_Loader.Crypt(zip, name);
        return zip;
    }

    static byte[] Manifest(string name, string bundle, string hash)
    {
        // A manifest is itself an encrypted bundle under its group's name, holding one entry with
        // the line "bundle hash".
        return Encrypted(name, Zip("assetbundlemanifest", bundle + " " + hash + "\n"));
    }

    /// <summary>
    /// With "/" as the base, GetBundleURL gives the path the server matches requests on; the same
    /// call serves and counts requests.
    /// </summary>
    static string PathOf(string name) { return T70L_AssetBundle.GetBundleURL("/", name, ""); }

    void Serve(string name, byte[] data) { server.files[PathOf(name)] = data; }

    /// <summary>
    /// Either callback sets ended, and Scene.Until runs frames until it does, failing the test if
    /// it never ends; on an error, data stays default.
    /// </summary>
    static (T data, string error) Load<T>(string id)
    {
        T data = default(T);
        string error = null;
        bool ended = false;
        BRAVOLIA_Loader.Load<T>(id, T70L_AssetLocation.AssetBundle)
            .Set_OnComplete(d => { data = d; ended = true; })
            .Set_OnError(e => { error = e; ended = true; });
        Assert.True(Scene.Until(() => ended));
        return (data, error);
    }

    [Fact]
    public void Bundle_givesItsAssetAsText_orItself_fromTheManifestOfItsGroup_orTheError()
    {
        // The manifest named after T70L_Unity.PlatformName is the one used when an id has no
        // "group:" part, as with "items|hello".
        Serve(T70L_Unity.PlatformName, Manifest(T70L_Unity.PlatformName, "items", NewHash()));
        Serve("items", Encrypted("items", Zip("hello.txt", "hello from a bundle")));
        Serve("grp", Manifest("grp", "extras", NewHash()));
        Serve("extras", Encrypted("extras", Zip("note", "from the group")));

        Assert.Equal("hello from a bundle", Load<string>("items|hello").data);
        // An id without "|asset" gives the bundle itself, and the capitalised "Items" still finds
        // the bundle served as "items".
        Assert.IsType<AssetBundle>(Load<AssetBundle>("Items").data);
        Assert.Equal("from the group", Load<string>("grp:extras|note").data);
        // grp's manifest lists only extras, so items fails through it even though the platform
        // manifest lists it.
        Assert.Contains("not in the manifest", Load<string>("grp:items|hello").error);
        Assert.Contains("not in AssetBundle", Load<string>("items|nope").error);
        Assert.Contains("Load Manifest error", Load<string>("unknown:items|hello").error);
        Serve("broken", Encoding.UTF8.GetBytes("not a manifest"));
        // A manifest that is not an encrypted zip fails the same way as one the server lacks.
        Assert.Contains("Load Manifest error", Load<string>("broken:items|hello").error);
    }

    [Fact]
    public void Bundle_comesFromTheCacheOnTheSecondLoad_orResources_withTheManifestFromTheCache()
    {
        // Two manifests give the same hash to "cached", so the second load takes the bundle from
        // the cache and the server sees one request for it.
        var hash = NewHash();
        Serve("cache1", Manifest("cache1", "cached", hash));
        Serve("cache2", Manifest("cache2", "cached", hash));
        Serve("cached", Encrypted("cached", Zip("a", "A")));
        Assert.Equal("A", Load<string>("cache1:cached|a").data);
        Assert.Equal("A", Load<string>("cache2:cached|a").data);
        Assert.Equal(1, server.Requests(PathOf("cached")));

        // With useCacheManifestAssetBundle the manifest comes from the cache file, and the bundle
        // it names from Resources/ab/<hash>.bytes, so neither reaches the server.
        var urls = new T70L_URLConfig { assetBundlePath = server.Url, useCacheManifestAssetBundle = true };
        Scene.Config(new T70L_Config { urlConfig = urls });
        var embedded = NewHash();
        File.WriteAllBytes(T70L_AssetBundle.GetBundleCachePath("cache3"), Manifest("cache3", "embedded", embedded));
        Directory.CreateDirectory(Path.Combine(Scene.Resources, "ab"));
        File.WriteAllBytes(Path.Combine(Scene.Resources, "ab", embedded + ".bytes"), Encrypted("embedded", Zip("e", "E")));
        Assert.Equal("E", Load<string>("cache3:embedded|e").data);
        Assert.Equal(0, server.Requests(PathOf("cache3")) + server.Requests(PathOf("embedded")));
        Assert.Equal(Path.Combine(Application.streamingAssetsPath, "ab", embedded + ".c"), T70L_AssetBundle.GetBundleStreamingPath("embedded", embedded));
    }

    static byte[] Gzip(byte[] data)
    {
        var packed = new MemoryStream();
        using (var gz = new GZipStream(packed, CompressionMode.Compress)) gz.Write(data);
        return packed.ToArray();
    }

    [Fact]
    public void RecompressedDownloads_areDecompressedIntoTheCache_thenLoaded()
    {
        // Dispose and the next constructor set the mode back to UNC_ENCRYPT.
        T70L_AssetBundle.mode = T70L_AssetBundle.Mode.LZ4_ENCRYPT_RECOMPRESS;
        var hash = NewHash();
        Serve("lz4", Gzip(Manifest("lz4", "packed", hash)));
        Serve("packed", Gzip(Encrypted("packed", Zip("p", "packed text"))));

        Assert.Equal("packed text", Load<string>("lz4:packed|p").data);
        // In this mode the bundle urls carry a "/lz4/" folder, which Serve already used because
        // the mode was set first.
        Assert.Contains("/lz4/", PathOf("packed"));
        // Both were gunzipped into the cache: the manifest is found by its name, the bundle by its
        // hash.
        Assert.True(T70L_AssetBundle.HasCache("lz4"));
        Assert.True(T70L_AssetBundle.HasCache(hash));
    }

    [Fact]
    public void ANewManifest_removesTheCachedBundlesNoManifestLists_andKeepsThoseOfCachedManifests_andOtherFiles()
    {
        // kept is listed by the served manifest, otherGroups by the cached "gems" manifest, stale
        // by none; economy and notes.txt are not bundles.
        var kept = NewHash();
        var otherGroups = NewHash();
        var stale = T70L_AssetBundle.GetBundleCachePath(NewHash());
        var economy = T70L_AssetBundle.CachePath + "economy";
        var other = T70L_AssetBundle.CachePath + "notes.txt";
        foreach (var path in new[] { stale, economy, other, T70L_AssetBundle.GetBundleCachePath(kept), T70L_AssetBundle.GetBundleCachePath(otherGroups) })
            File.WriteAllText(path, "x");
        File.WriteAllBytes(T70L_AssetBundle.GetBundleCachePath("gems"), Manifest("gems", "ruby", otherGroups));
        Serve("clean", Manifest("clean", "keep", kept));

        // The load itself fails, as absent is not in the manifest, but reading the manifest is
        // enough to clean the cache.
        Load<string>("clean:absent|x");
        Assert.False(File.Exists(stale));
        Assert.True(File.Exists(economy) && File.Exists(other));
        Assert.True(T70L_AssetBundle.HasCache(kept) && T70L_AssetBundle.HasCache("clean"));
        Assert.True(T70L_AssetBundle.HasCache(otherGroups));
    }
}
