// A stand-in for the Unity engine, not the engine: its assets, and asset bundles in the stand-in's own plain
// format (a zip archive whose entries are the assets by name), with only what the game's scripts, the example
// and the tests call. Nothing is rendered and no sound is played.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		public byte[] bytes { get; private set; }
		public string text { get { return Encoding.UTF8.GetString(bytes); } }

		public TextAsset(byte[] bytes) { this.bytes = bytes; }
	}

	public class Texture2D : Object
	{
		public int width { get; private set; }
		public int height { get; private set; }

		public Texture2D(int width, int height)
		{
			this.width = width;
			this.height = height;
		}

		public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height) { }

		// Reads the size from a PNG's header; false for other data.
		public bool LoadImage(byte[] data, bool markNonReadable = false)
		{
			byte[] png = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A };
			if (data == null || data.Length < 24) return false;
			for (int i = 0; i < png.Length; i++)
				if (data[i] != png[i]) return false;
			width = data[16] << 24 | data[17] << 16 | data[18] << 8 | data[19];
			height = data[20] << 24 | data[21] << 16 | data[22] << 8 | data[23];
			return true;
		}
	}

	public class AudioClip : Object { }

	public class Shader : Object
	{
		public static Shader Find(string name) { return new Shader { name = name }; }
	}

	public class Material : Object
	{
		public Color color = new Color(1f, 1f, 1f);

		// Nothing is rendered, so the shader is not kept.
		public Material(Shader shader) { }
	}

	public class Renderer : Component
	{
		public Material material;
	}

	public class ParticleSystem : Component
	{
		public bool isPlaying { get; private set; }
		public void Play(bool withChildren = true) { isPlaying = true; }
	}

	public abstract class CustomYieldInstruction
	{
		public abstract bool keepWaiting { get; }
	}

	// Operations of the stand-in finish when they are made.
	public class AsyncOperation : CustomYieldInstruction
	{
		public bool isDone { get { return true; } }
		public float progress { get { return 1f; } }
		public override bool keepWaiting { get { return !isDone; } }
	}

	public class AssetBundleCreateRequest : AsyncOperation
	{
		public AssetBundle assetBundle { get; internal set; }
	}

	public class AssetBundleRequest : AsyncOperation
	{
		public Object asset { get; internal set; }
	}

	public class AssetBundle : Object
	{
		readonly Dictionary<string, byte[]> entries = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);

		// A bundle is a zip archive; data that isn't one gives null.
		public static AssetBundle LoadFromMemory(byte[] binary)
		{
			try
			{
				var ab = new AssetBundle();
				using (var zip = new ZipArchive(new MemoryStream(binary)))
				{
					foreach (var e in zip.Entries)
					{
						var data = new MemoryStream();
						using (var s = e.Open()) s.CopyTo(data);
						ab.entries[e.FullName] = data.ToArray();
						ab.entries.TryAdd(Path.GetFileNameWithoutExtension(e.FullName), data.ToArray());
					}
				}
				return ab;
			}
			catch (Exception)
			{
				return null;
			}
		}

		public static AssetBundleCreateRequest LoadFromMemoryAsync(byte[] binary) { return new AssetBundleCreateRequest { assetBundle = LoadFromMemory(binary) }; }
		public static AssetBundle LoadFromFile(string path) { return File.Exists(path) ? LoadFromMemory(File.ReadAllBytes(path)) : null; }

		public AssetBundleRequest LoadAssetAsync<T>(string name) { return LoadAssetAsync(name, typeof(T)); }

		public AssetBundleRequest LoadAssetAsync(string name, Type type)
		{
			byte[] data;
			return new AssetBundleRequest { asset = entries.TryGetValue(name, out data) ? Asset.FromBytes(data, name, type) : null };
		}

		public void Unload(bool unloadAllLoadedObjects) { entries.Clear(); }
	}

	// The entry "assetbundlemanifest" of a bundle: one line a bundle, its name and its hash.
	public class AssetBundleManifest : Object
	{
		readonly Dictionary<string, Hash128> hashes = new Dictionary<string, Hash128>();

		internal AssetBundleManifest(string text)
		{
			foreach (var line in text.Split('\n'))
			{
				var cells = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
				if (cells.Length >= 2) hashes[cells[0]] = Hash128.Parse(cells[1]);
			}
		}

		public string[] GetAllAssetBundles() { return new List<string>(hashes.Keys).ToArray(); }

		public Hash128 GetAssetBundleHash(string assetBundleName)
		{
			Hash128 h;
			hashes.TryGetValue(assetBundleName, out h);
			return h;
		}
	}
}
