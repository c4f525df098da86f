/*
 * Tests BRAVOLIA_EconomyT, which fills an economy's public fields from JSON. When configURL names
 * the resource, the first Api access already holds the resource's values and isReady; with a web
 * url, Api starts with the field defaults, a JSON answer replaces them, is written to
 * temporaryCachePath under the resource id and raises OnReady, and a failing, silent or non-JSON
 * answer falls back to the cached copy, else to the bundled one. Each test writes the resource and
 * cache files it needs before touching Api.
 */
using System.IO;
using UnityEngine;
using Xunit;

// The state is kept per class, so each test has its own economy.
public class EconomyTests
{
    /// <summary>
    /// Static fields are separate for each closed generic type, so each subclass below holds its
    /// own url and resource; configURL falls back to the resource id when no url is set.
    /// </summary>
    public class Economy<T> : BRAVOLIA_EconomyT<T> where T : BRAVOLIA_Economy, new()
    {
        public static string url, resource;
        /// <summary>
        /// These defaults are what a test sees before any JSON has been applied.
        /// </summary>
        public int coins = 1;
        public string title = "none";
        public override string configURL { get { return url ?? resource; } }
        public override string resourceID { get { return resource; } }
    }

    public class Bundled : Economy<Bundled> { }
    public class Remote : Economy<Remote> { }
    public class FailingCached : Economy<FailingCached> { }
    public class FailingBundled : Economy<FailingBundled> { }
    public class NotJsonRemote : Economy<NotJsonRemote> { }
    public class Silent : Economy<Silent> { }
    public class NotJson : Economy<NotJson> { }

    // The bundled resource and, where given, the cached copy of a download.
    static void Files(string resource, string bundled, string cached = null)
    {
        // The bundled copy goes to <resource>.json under Scene.Resources.
        Scene.Write(Path.Combine(Scene.Resources, resource + ".json"), bundled);
        var cache = Path.Combine(Application.temporaryCachePath, resource);
        // Deleting first keeps a cached copy from an earlier run out of the test; File.Delete does
        // nothing for a missing file.
        File.Delete(cache);
        if (cached != null) File.WriteAllText(cache, cached);
    }

    [Fact]
    public void Bundled_givesTheResourcesFields_andRaisesOnReady()
    {
        // The assignment both sets Bundled.resource and passes the same id to Files.
        Files(Bundled.resource = "eco_bundled", "{\"coins\": 7, \"title\": \"bundled\"}");
        bool raised = false;
        Bundled.OnReady += () => raised = true;

        Assert.Equal((7, "bundled"), (Bundled.Api.coins, Bundled.Api.title));
        Assert.True(Bundled.isReady);
        Assert.True(raised);
    }

    [Fact]
    public void Remote_valuesWin_andAreCached()
    {
        using (var server = new TestServer())
        {
            server.Add("/economy", "{\"coins\": 42}");
            Remote.url = server.Url + "economy";
            Files(Remote.resource = "eco_remote", "{\"coins\": 7}");
            bool raised = false;
            Remote.OnReady += () => raised = true;

            // A url is set, so the first read gives the default 1, not the bundled 7.
            Assert.Equal(1, Remote.Api.coins);
            Assert.True(Scene.Until(() => raised));
            Assert.Equal(42, Remote.Api.coins);
            Assert.Contains("42", File.ReadAllText(Path.Combine(Application.temporaryCachePath, "eco_remote")));
        }
    }

    [Fact]
    public void RemoteFailingOrNotJson_usesTheCachedCopy_elseTheBundledOne()
    {
        using (var server = new TestServer())
        {
            FailingCached.url = FailingBundled.url = server.Url + "missing";
            // Both urls point where the server has no file, so they fail: FailingCached should
            // give its cached 9, FailingBundled, with no cache, its bundled 7.
            Files(FailingCached.resource = "eco_cached", "{\"coins\": 7}", "{\"coins\": 9}");
            Files(FailingBundled.resource = "eco_fallback", "{\"coins\": 7}");
            server.Add("/economy", "coins: 42");
            NotJsonRemote.url = server.Url + "economy";
            // The body "coins: 42" is not JSON, so the cached 9 wins over both it and the bundled
            // 7.
            Files(NotJsonRemote.resource = "eco_notjson", "{\"coins\": 7}", "{\"coins\": 9}");

            Assert.True(Scene.Until(() => FailingCached.isReady && FailingBundled.isReady && NotJsonRemote.isReady));
            Assert.Equal(9, FailingCached.Api.coins);
            Assert.Equal(7, FailingBundled.Api.coins);
            Assert.Equal(9, NotJsonRemote.Api.coins);
        }
    }

    [Fact]
    public void AServerThatDoesNotAnswer_givesTheCachedValuesAfterTheTimeout()
    {
        using (var server = new TestServer { Silent = true })
        {
            Silent.url = server.Url + "economy";
            Files(Silent.resource = "eco_silent", "{\"coins\": 7}", "{\"coins\": 9}");

            Assert.False(Silent.isReady);
            // The server never answers: not ready after 4 seconds but ready within the next 3, so
            // the timeout falls between 4 and 7 seconds.
            Assert.False(Scene.Until(() => Silent.isReady, 4f));
            Assert.True(Scene.Until(() => Silent.isReady, 3f));
            Assert.Equal(9, Silent.Api.coins);
        }
    }

    [Fact]
    public void AResourceThatIsNotJson_leavesTheDefaults_andIsNotReady()
    {
        Files(NotJson.resource = "eco_broken", "coins: 7");

        // The resource "coins: 7" is not JSON, so no field changes and OnReady is never earned.
        Assert.Equal((1, "none"), (NotJson.Api.coins, NotJson.Api.title));
        Assert.False(NotJson.isReady);
    }
}
