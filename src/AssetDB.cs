using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The game's shared assets, read from Resources/AssetDB.
/// </summary>
public class AssetDB : BRAVOLIA_AssetDB<AssetDB>
{
    Dictionary<Color, Material> colorMaterials = new Dictionary<Color, Material>();

    /// <summary>
    /// One material per colour, made on first use and reused after.
    /// </summary>
    public Material GetColorMaterial(Color color)
    {
        Material m;
        if (!colorMaterials.TryGetValue(color, out m))
        {
            m = new Material(Shader.Find("Particles/Standard Unlit"));
            m.color = color;
            colorMaterials.Add(color, m);
        }
        return m;
    }
}
