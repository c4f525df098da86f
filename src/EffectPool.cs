/*
 * Plays named particle effects by cycling through a fixed set of particle systems per effect,
 * optionally swapping in a coloured material. The most recently awakened instance serves the
 * static Play. The id lookup is built from its list on the first Play and is not rebuilt later.
 */
using System.Collections.Generic;
using UnityEngine;

public class EffectPool : MonoBehaviour
{
    public Effect[] effects;

    public static void Play(string effectId, Vector3 position, Color? c = null)
    {
        if (api == null)
        {
            Debug.LogWarning("EffectPool not yet ready!");
            return;
        }
        if (cache == null)
            InitCache();

        Effect e;
        // An unknown id is ignored without a warning.
        if (cache.TryGetValue(effectId, out e))
            e.Play(position, c);
    }

    static void InitCache()
    {
        cache = new Dictionary<string, Effect>();
        for (int i = 0; i < api.effects.Length; i++)
        {
            Effect p = api.effects[i];
            cache.Add(p.id, p);
        }
    }

    static Dictionary<string, Effect> cache;
    static EffectPool api;

    void Awake()
    {
        api = this;
    }

    [System.Serializable]
    public class Effect
    {
        public string id;
        public Vector3 offset;
        public ParticleSystem[] pool;

        int lastIndex = 0;

        public void Play(Vector3 position, Color? color)
        {
            ParticleSystem ps = pool[lastIndex];

            ps.transform.position = position + offset;
            if (color.HasValue)
            {
                Renderer renderer = ps.gameObject.GetComponent<Renderer>();
                if(renderer != null)
                {
                    renderer.material = BRAVOLIA_AssetDB<AssetDB>.Api.GetColorMaterial(color.Value);
                }
            }
            ps.Play(true);
            // Round-robin: with three systems, plays use 0, 1, 2, 0, and so on, so a fourth play
            // reuses the first system.
            lastIndex = (lastIndex + 1) % pool.Length;
        }
    }
}
