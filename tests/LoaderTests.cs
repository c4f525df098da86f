/*
 * Tests BRAVOLIA_Loader's sources, Resources, Web, StreamingAssets and local files, alone and
 * combined through T70L_AssetLocation flags, then its priority queue and T70L_Group. Each test
 * sets the loader up with Scene.Config, starts loads and runs frames with Scene.Until until the
 * callbacks have fired. Web tests use a TestServer that counts requests and can hold answers back,
 * which lets a test see how many loads run at once.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

public class LoaderTests
{
    /// <summary>
    /// webPath is the base the Web location puts before relative ids, so "a.txt" is read from
    /// server.Url + "a.txt"; full urls are read as they stand.
    /// </summary>
    static T70L_URLConfig Urls(string webPath = null)
    {
        return new T70L_URLConfig { webPath = webPath };
    }

    // Loads through BRAVOLIA_Loader as a game does and runs frames until it ends: the data or the error,
    // and the url it was read from.
    static (T data, string error, string url) Load<T>(string id, T70L_AssetLocation location, bool preferLocal = false)
    {
        T data = default(T);
        string error = null;
        bool ended = false;
        var asset = BRAVOLIA_Loader.Load<T>(id, location)
            .Set_OnComplete(d => { data = d; ended = true; })
            .Set_OnError(e => { error = e; ended = true; });
        // Set after Load returns and before Scene.Until runs any frame.
        asset.preferLocalContent = preferLocal;
        Assert.True(Scene.Until(() => ended));
        // asset.url is where the data was read from, which the offline load checks is the
        // temporary cache.
        return (data, error, asset.url);
    }

    /// <summary>
    /// Only the start of a PNG: width and height are written as one byte each, at 19 and 23, the
    /// last bytes of the big-endian IHDR fields, so only sizes up to 255 come out right.
    /// </summary>
    static byte[] Png(int width, int height)
    {
        var png = new byte[33];
        new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A, 0, 0, 0, 13, 0x49, 0x48, 0x44, 0x52 }.CopyTo(png, 0);
        png[19] = (byte)width;
        png[23] = (byte)height;
        return png;
    }

    [Fact]
    public void Resources_giveTextAndBytes_andTheErrorForAMissingFile()
    {
        Scene.Write(Path.Combine(Scene.Resources, "texts", "hello.txt"), "hello");
        string text = null, error = null;
        byte[] bytes = null;

        // As a string the id drops the extension, as bytes it keeps it; both read the same file.
        BRAVOLIA_Loader.Load_Resources<string>("texts/hello", t => text = t, e => error = e);
        BRAVOLIA_Loader.Load_Resources<byte[]>("texts/hello.txt", b => bytes = b, e => error = e);
        Assert.True(Scene.Until(() => text != null && bytes != null));
        Assert.Equal("hello", text);
        Assert.Equal("hello"u8.ToArray(), bytes);
        Assert.Null(error);

        BRAVOLIA_Loader.Load_Resources<string>("texts/missing", t => text = t, e => error = e);
        Assert.True(Scene.Until(() => error != null));
        // The error names the id that was not found.
        Assert.Contains("texts/missing", error);
    }

    [Fact]
    public void Web_givesTheBodyAsText_bytesAndTexture_andTheErrorOf404()
    {
        using (var server = new TestServer())
        {
            server.Add("/a.txt", "from the web");
            server.files["/a.png"] = Png(16, 8);
            Scene.Config(new T70L_Config { urlConfig = Urls(server.Url) });

            Assert.Equal("from the web", Load<string>("a.txt", T70L_AssetLocation.Web).data);
            Assert.Equal("from the web"u8.ToArray(), Load<byte[]>(server.Url + "a.txt?bytes", T70L_AssetLocation.Web).data);
            var texture = Load<Texture2D>("a.png", T70L_AssetLocation.Web).data;
            Assert.Equal((16, 8), (texture.width, texture.height));
            // A 404 from the server ends in OnError with the status in the text.
            Assert.Contains("404", Load<string>("none.txt", T70L_AssetLocation.Web).error);
        }
    }

    /// <summary>
    /// Returns only the text, so nothing keeps the loaded asset alive, which the offline load at
    /// the end of the test relies on.
    /// </summary>
    static string LoadThenForget(string url)
    {
        return Load<string>(url, T70L_AssetLocation.Web | T70L_AssetLocation.Local).data;
    }

    [Fact]
    public void WebAndLocal_savesTheWebCopy_andAnswersFromItOffline_orFirstWhenPreferred()
    {
        string url, preferred;
        using (var server = new TestServer())
        {
            Scene.Config(new T70L_Config { urlConfig = Urls() });
            // The query string is part of the url; the offline load later uses the same url and
            // finds the saved copy by it.
            url = server.Url + "a.txt?v=1&w=2";
            preferred = server.Url + "b.txt";
            server.Add("/a.txt", "saved");
            server.Add("/b.txt", "fresh");
            Assert.Equal("saved", LoadThenForget(url));

            // GetLocalName gives the file name the loader saves a web url under in the temporary
            // cache.
            var cached = Application.temporaryCachePath + "/" + T70L_AssetUpdater.GetLocalName(preferred);
            Scene.Write(cached, "cached");
            // With preferLocal the saved "cached" answers at once, and the web copy "fresh" then
            // overwrites the file.
            Assert.Equal("cached", Load<string>(preferred, T70L_AssetLocation.Web | T70L_AssetLocation.Local, true).data);
            Assert.True(Scene.Until(() => File.ReadAllText(cached) == "fresh"));
        }

        // The web request of the first load is gone with it, so this one meets no server.
        GC.Collect();
        GC.WaitForPendingFinalizers();
        // The server is gone, so this answer comes from the copy saved by the first load, with no
        // error.
        var offline = Load<string>(url, T70L_AssetLocation.Web | T70L_AssetLocation.Local);
        Assert.Equal(("saved", (string)null), (offline.data, offline.error));
        Assert.StartsWith(Application.temporaryCachePath, offline.url);
    }

    [Fact]
    public void StreamingAssets_readItsFolder_aFileUrlReadsLocally_andResourcesAnswerWhenTheWebFails()
    {
        var streamed = Path.Combine(Application.streamingAssetsPath, "s.txt");
        Scene.Write(streamed, "streamed");
        Scene.Write(Path.Combine(Scene.Resources, "texts", "fallback.txt"), "embedded");
        using (var server = new TestServer())
        {
            Scene.Config(new T70L_Config { urlConfig = Urls(server.Url) });
            Assert.Equal("streamed", Load<string>("s.txt", T70L_AssetLocation.StreamingAssets).data);
            Assert.Equal("streamed", Load<string>(new Uri(streamed).AbsoluteUri, T70L_AssetLocation.Local).data);
            // The web has no /texts/fallback, so Resources answers, after exactly one request.
            Assert.Equal("embedded", Load<string>("texts/fallback", T70L_AssetLocation.Web | T70L_AssetLocation.Resources).data);
            Assert.Equal(1, server.Requests("/texts/fallback"));
        }
    }

    [Fact]
    public void Queued_higherPriorityStartsFirst_andMaxLoadersBoundsTheLoadsAtOnce()
    {
        Scene.Write(Path.Combine(Scene.Resources, "texts", "hello.txt"), "hello");
        // With one loader, the three queued loads start one at a time by priority, highest first:
        // 5, 1, 0, though they were queued as 0, 5, 1.
        Scene.Config(new T70L_Config { maxLoaders = 1 });
        var order = new List<int>();
        foreach (var priority in new[] { 0, 5, 1 })
        {
            BRAVOLIA_Loader.Load_Resources<string>("texts/hello", t => order.Add(priority), null).priority = priority;
        }
        Assert.True(Scene.Until(() => order.Count == 3));
        Assert.Equal(new[] { 5, 1, 0 }, order);

        using (var server = new TestServer())
        {
            // Hold keeps requests open until Release; running counts open requests and mostRunning
            // their peak.
            server.Hold();
            Scene.Config(new T70L_Config { maxLoaders = 2, urlConfig = Urls(server.Url) });
            int done = 0;
            for (int i = 0; i < 4; i++)
            {
                server.Add("/" + i, "x");
                BRAVOLIA_Loader.Load_Web<string>(i.ToString()).Set_OnComplete(t => done++);
            }
            Assert.True(Scene.Until(() => server.running == 2));
            // Twenty frames with two held requests give the loader time to start more if
            // maxLoaders did not bound it.
            Scene.Frames(20);
            server.Release();
            Assert.True(Scene.Until(() => done == 4));
            Assert.Equal(2, server.mostRunning);
        }
    }

    [Fact]
    public void Group_completesOnceWithItsAssetsByKey_failsOnANeededError_andNestedGroupsAreOptional()
    {
        Scene.Write(Path.Combine(Scene.Resources, "texts", "hello.txt"), "hello");
        Scene.Config(new T70L_Config());
        var completions = new List<Dictionary<string, object>>();
        string outerError = null;
        float progress = 0;

        // Loads started between BeginGroup and EndGroup join the group, and OnComplete gets their
        // results in a dictionary by key.
        var outer = T70L_Group.BeginGroup("outer")
            .Set_OnProgress(p => progress = p)
            .Set_OnComplete(d => completions.Add(d))
            .Set_OnError(e => outerError = e);
        // localId replaces the id as the key; the byte load keeps its id "texts/hello.txt", and
        // AddLoaded puts an already known value in the group.
        BRAVOLIA_Loader.Load<string>("texts/hello", T70L_AssetLocation.Resources).localId = "greeting";
        BRAVOLIA_Loader.Load<byte[]>("texts/hello.txt", T70L_AssetLocation.Resources);
        T70L_Group.AddLoaded("score", 3);
        string innerError = null;
        // A nested group's failure reaches its own OnError only; the outer group still completes.
        T70L_Group.BeginGroup().Set_OnError(e => innerError = e);
        BRAVOLIA_Loader.Load<string>("texts/missing", T70L_AssetLocation.Resources);
        T70L_Group.EndGroup();
        T70L_Group.EndGroup("outer");

        Assert.Same(outer, T70L_Group.GetGroup("outer"));
        Assert.True(Scene.Until(() => completions.Count > 0));
        // Five more frames show the outer group completes only once.
        Scene.Frames(5);
        Assert.NotNull(innerError);
        Assert.Null(outerError);
        Assert.Equal(1f, progress);
        var loaded = Assert.Single(completions);
        Assert.Equal(new[] { "score", "greeting", "texts/hello.txt" }, loaded.Keys);
        Assert.Equal("hello", loaded["greeting"]);

        string failed = null;
        // A load of the group's own that fails fails the group, and its OnComplete never runs, so
        // completions keeps one entry.
        T70L_Group.BeginGroup().Set_OnError(e => failed = e).Set_OnComplete(d => completions.Add(d));
        BRAVOLIA_Loader.Load<string>("texts/hello", T70L_AssetLocation.Resources);
        BRAVOLIA_Loader.Load<string>("texts/missing", T70L_AssetLocation.Resources);
        T70L_Group.EndGroup();
        Assert.True(Scene.Until(() => failed != null));
        Assert.Single(completions);
    }
}
