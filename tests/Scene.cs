using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

// The code keeps its state in statics, so the tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

// The host's part for the tests: the scene's objects, its frames and its files.
static class Scene
{
    public static string Resources { get { return Path.Combine(AppContext.BaseDirectory, "Resources"); } }

    public static void Write(string path, string text)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllText(path, text);
    }

    // Runs frames until done holds; false after the time is up.
    public static bool Until(Func<bool> done, float seconds = 10f)
    {
        float end = Time.realtimeSinceStartup + seconds;
        while (!done())
        {
            if (Time.realtimeSinceStartup > end) return false;
            Host.RunFrame();
            Thread.Sleep(2);
        }
        return true;
    }

    public static void Frames(int n)
    {
        for (int i = 0; i < n; i++) Host.RunFrame();
    }

    // As a scene does: the component's fields are set before it wakes.
    public static T Add<T>(Action<T> set) where T : Component, new()
    {
        var go = new GameObject(typeof(T).Name);
        go.SetActive(false);
        set(go.AddComponent<T>());
        go.SetActive(true);
        return go.GetComponent<T>();
    }

    public static void Config(T70L_Config config)
    {
        Add<BRAVOLIA_LConfig>(c => c.Config = config);
    }

    public static string Console(Action action)
    {
        var output = new StringWriter();
        var was = System.Console.Out;
        System.Console.SetOut(output);
        try { action(); }
        finally { System.Console.SetOut(was); }
        return output.ToString();
    }
}

// An HTTP server on 127.0.0.1 for the web loads: it serves files by path, counts requests, and can hold
// its answers from Hold() to Release() or leave them unanswered while Silent.
sealed class TestServer : IDisposable
{
    readonly HttpListener listener = new HttpListener();
    public readonly Dictionary<string, byte[]> files = new Dictionary<string, byte[]>();
    public readonly Dictionary<string, int> requests = new Dictionary<string, int>();
    TaskCompletionSource<bool> open = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
    public bool Silent;
    public int running, mostRunning;
    public readonly string Url;

    public TestServer()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        Url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
        probe.Stop();
        listener.Prefixes.Add(Url);
        listener.Start();
        Release();
        Task.Run(Serve);
    }

    public void Hold() { open = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously); }
    public void Release() { open.TrySetResult(true); }

    public void Add(string path, string text) { files[path] = System.Text.Encoding.UTF8.GetBytes(text); }

    public int Requests(string path)
    {
        lock (requests) return requests.TryGetValue(path, out int n) ? n : 0;
    }

    async Task Serve()
    {
        while (listener.IsListening)
        {
            HttpListenerContext context;
            try { context = await listener.GetContextAsync(); }
            catch (Exception) { return; }
            _ = Answer(context);
        }
    }

    async Task Answer(HttpListenerContext context)
    {
        var path = context.Request.Url.AbsolutePath;
        lock (requests) requests[path] = Requests(path) + 1;
        if (Silent) return;
        lock (requests) mostRunning = Math.Max(mostRunning, ++running);
        await open.Task;
        lock (requests) running--;
        try
        {
            if (files.TryGetValue(path, out byte[] body)) context.Response.OutputStream.Write(body);
            else context.Response.StatusCode = 404;
            context.Response.Close();
        }
        catch (Exception) { }
    }

    public void Dispose()
    {
        Release();
        listener.Close();
    }
}
