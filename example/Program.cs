// The host's part, as a Unity player would play it: builds one scene in code from the game's components and
// runs its frames. As a game script would, it loads the text asset that its first argument names (a url or a
// path), takes two objects from the pool and returns them, plays an effect in a colour and clicks the
// remove-ads button, printing each result. Exits 1 when the load fails.
using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;

static class Program
{
    static int Main(string[] args)
    {
        if (args.Length != 1)
        {
            Console.WriteLine("usage: dotnet run --project example -- <url or path>");
            return 2;
        }

        var scene = new GameObject("Scene");
        scene.SetActive(false);
        scene.AddComponent<BRAVOLIA_LConfig>().Config = new T70L_Config();
        var bullet = new GameObject("bullet");
        var pool = new BRAVOLIA_Pool.PoolPrefab { bluePrint = bullet, prewarm = 2, autoActive = true };
        scene.AddComponent<BRAVOLIA_Pool>().prefabs = new List<BRAVOLIA_Pool.PoolPrefab> { pool };
        var spark = new GameObject("spark");
        spark.AddComponent<Renderer>();
        var effect = new EffectPool.Effect { id = "spark", offset = new Vector3(0, 1, 0), pool = new[] { spark.AddComponent<ParticleSystem>() } };
        scene.AddComponent<EffectPool>().effects = new[] { effect };
        scene.SetActive(true);

        var buttonObject = new GameObject("RemoveAds");
        var button = buttonObject.AddComponent<Button>();
        button.onClick.AddListener(buttonObject.AddComponent<BuyRemoveAds>().OnClick_RemoveAds);

        string text = null, error = null;
        BRAVOLIA_Loader.Load_Web<string>(args[0]).Set_OnComplete(t => text = t).Set_OnError(e => error = e);
        for (int frame = 0; text == null && error == null && frame < 3000; frame++)
        {
            Host.RunFrame();
            Thread.Sleep(10);
        }
        Console.WriteLine(error == null ? "loaded: " + text : "load failed: " + error);

        var first = BRAVOLIA_Pool.GetPrefab("bullet");
        var second = BRAVOLIA_Pool.GetPrefab("bullet");
        Console.WriteLine("from the pool: " + first.name + ", " + second.name + " (active: " + first.activeSelf + ")");
        Console.WriteLine("returned: " + BRAVOLIA_Pool.Return(first) + ", " + BRAVOLIA_Pool.Return(second) + " (" + pool.pool.Count + " in the pool)");

        EffectPool.Play("spark", new Vector3(1, 2, 3), new Color(1, 0, 0));
        var system = effect.pool[0];
        Console.WriteLine("effect at " + system.transform.position + ", playing: " + system.isPlaying + ", colour: " + spark.GetComponent<Renderer>().material.color);

        button.onClick.Invoke();
        Console.WriteLine("remove ads clicked: ads removed " + Player.Api.adsRemoved + ", button shown " + buttonObject.activeSelf);
        return error == null ? 0 : 1;
    }
}
