/*
 * Tests BRAVOLIA_Pool and EffectPool in one scene built by the static constructor, which adds a
 * BRAVOLIA_Pool holding two PoolPrefabs: bullets, prewarmed to three, activated on get and kept
 * under holder, and enemies, whose blueprint carries a Renderer. Tests read each PoolPrefab's pool
 * list to see how many inactive objects it keeps, so a test that takes objects out puts them back
 * before it ends. The effect test adds an EffectPool whose effects play a set of ParticleSystems
 * in turn.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

// The first BRAVOLIA_Pool in a scene is the one in use, so the tests share one scene and each its own pools.
public class PoolTests
{
    static readonly GameObject holder = new GameObject("holder");
    static readonly BRAVOLIA_Pool.PoolPrefab bullets, enemies;

    static PoolTests()
    {
        var bullet = new GameObject("bullet");
        bullets = new BRAVOLIA_Pool.PoolPrefab { id = "bullets", bluePrint = bullet, prewarm = 3, autoActive = true, autoParent = true, poolTransform = holder.transform };
        var enemy = new GameObject("enemy");
        enemy.AddComponent<Renderer>();
        // Given no id, this pool is still found as "enemy", the name of its blueprint, as the
        // later test shows.
        enemies = new BRAVOLIA_Pool.PoolPrefab { bluePrint = enemy };
        Scene.Add<BRAVOLIA_Pool>(p => p.prefabs = new List<BRAVOLIA_Pool.PoolPrefab> { bullets, enemies });
    }

    [Fact]
    public void Prewarm_fillsThePool_andGetAndReturnWithoutAnId_applyAutoActiveAndAutoParent()
    {
        // Three frames let the prewarm fill the pool with inactive copies under holder.
        Scene.Frames(3);
        Assert.Equal(3, bullets.pool.Count);
        Assert.All(bullets.pool, b => Assert.False(b.activeSelf));
        Assert.Same(holder.transform, bullets.pool[0].transform.parent);

        // Taking one leaves two in the pool, and autoActive hands it out active.
        var go = BRAVOLIA_Pool.GetPrefab("bullets");
        Assert.True(go.activeSelf);
        Assert.Equal(2, bullets.pool.Count);
        // Detached so that Return's putting it back under holder shows.
        go.transform.SetParent(null, false);

        Assert.True(BRAVOLIA_Pool.Return(go));
        Assert.False(go.activeSelf);
        Assert.Same(holder.transform, go.transform.parent);
        Assert.Equal(3, bullets.pool.Count);
    }

    [Fact]
    public void UnknownOrEmptyIds_warnAndGiveNull_andAnObjectNoPoolGaveIsDestroyedOnReturn()
    {
        GameObject unknown = null, empty = null;
        var output = Scene.Console(() =>
        {
            unknown = BRAVOLIA_Pool.GetPrefab("nope");
            empty = BRAVOLIA_Pool.GetPrefab("");
        });
        Assert.True(unknown == null && empty == null);
        Assert.Contains("Pool Id not found <nope>", output);
        Assert.Contains("Pool id should not be null or empty", output);

        var stray = new GameObject("stray");
        Assert.False(BRAVOLIA_Pool.Return(stray));
        // Return destroys an object no pool gave out, and a destroyed object compares equal to
        // null.
        Assert.True(stray == null);
    }

    [Fact]
    public void GetPrefabT_givesTheComponent_andResizeGrowsAndShrinksAListThroughThePool()
    {
        var renderer = BRAVOLIA_Pool.GetPrefab<Renderer>("enemy");
        Assert.NotNull(renderer);
        Assert.True(BRAVOLIA_Pool.Return(renderer, "enemy"));

        // Growing from empty to 3 takes three different renderers from the pool.
        var list = BRAVOLIA_Pool.Resize(new List<Renderer>(), 3, "enemy");
        Assert.Equal(3, new HashSet<Renderer>(list).Count);
        Assert.All(list, r => Assert.NotNull(r));
        int inPool = enemies.pool.Count;

        // Shrinking from 3 to 1 returns two, so the pool grows by two.
        list = BRAVOLIA_Pool.Resize(list, 1, "enemy");
        Assert.Single(list);
        Assert.Equal(inPool + 2, enemies.pool.Count);
    }

    [Fact]
    public void Play_movesAndPlaysTheSystemsInTurn_inAssetDBsMaterialOfTheColour()
    {
        var systems = new ParticleSystem[2];
        for (int i = 0; i < systems.Length; i++)
        {
            var go = new GameObject("spark");
            go.AddComponent<Renderer>();
            systems[i] = go.AddComponent<ParticleSystem>();
        }
        // offset is added to the position given to Play: (1, 1, 1) + (0, 1, 0) = (1, 2, 1).
        var effect = new EffectPool.Effect { id = "spark", offset = new Vector3(0, 1, 0), pool = systems };
        Scene.Add<EffectPool>(p => p.effects = new[] { effect });
        var red = new Color(1, 0, 0);

        // Each Play takes the next system: the first call plays systems[0], the second systems[1].
        EffectPool.Play("spark", new Vector3(1, 1, 1), red);
        Assert.Equal((true, false), (systems[0].isPlaying, systems[1].isPlaying));
        Assert.Equal(new Vector3(1, 2, 1), systems[0].transform.position);
        EffectPool.Play("spark", new Vector3(2, 2, 2), red);
        Assert.True(systems[1].isPlaying);
        Assert.Equal(new Vector3(2, 3, 2), systems[1].transform.position);

        var material = systems[0].GetComponent<Renderer>().material;
        Assert.Equal(red, material.color);
        // Both systems share one material for the colour.
        Assert.Same(material, systems[1].GetComponent<Renderer>().material);
        // A third Play wraps back to systems[0] and gives it blue.
        EffectPool.Play("spark", new Vector3(0, 0, 0), new Color(0, 0, 1));
        Assert.Equal(new Color(0, 0, 1), systems[0].GetComponent<Renderer>().material.color);
    }
}
