// A stand-in for the Unity engine, not the engine: the player's folders, Resources and JsonUtility,
// with only what the game's scripts, the example and the tests call.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
	public static class Application
	{
		// The host is the running program, so the player is always playing.
		public static bool isPlaying { get { return true; } }

		public static RuntimePlatform platform
		{
			get
			{
				if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows)) return RuntimePlatform.WindowsPlayer;
				if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX)) return RuntimePlatform.OSXPlayer;
				return RuntimePlatform.LinuxPlayer;
			}
		}

		// Real folders beside the running program.
		public static string temporaryCachePath { get { return Folder("Cache"); } }
		public static string persistentDataPath { get { return Folder("Persistent"); } }
		public static string streamingAssetsPath { get { return Folder("StreamingAssets"); } }

		static string Folder(string name)
		{
			var path = Path.Combine(AppContext.BaseDirectory, name);
			Directory.CreateDirectory(path);
			return path;
		}
	}

	public static class Resources
	{
		public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }

		// The file under the Resources folder beside the program, its path given without extension.
		public static Object Load(string path, Type systemTypeInstance)
		{
			var full = Path.Combine(AppContext.BaseDirectory, "Resources", path);
			var dir = Path.GetDirectoryName(full);
			if (!Directory.Exists(dir)) return null;
			var name = Path.GetFileName(full);
			foreach (var file in Directory.GetFiles(dir))
			{
				if (Path.GetFileName(file) == name || Path.GetFileNameWithoutExtension(file) == name)
					return Asset.FromBytes(File.ReadAllBytes(file), name, systemTypeInstance);
			}
			return null;
		}
	}

	internal static class Asset
	{
		// An asset of the requested type made from a file's bytes, or null where they can't make one.
		internal static Object FromBytes(byte[] bytes, string name, Type type)
		{
			Object obj = null;
			if (type == typeof(TextAsset) || type == typeof(Object))
			{
				obj = new TextAsset(bytes);
			}
			else if (type == typeof(Texture2D))
			{
				var tex = new Texture2D(2, 2);
				if (tex.LoadImage(bytes)) obj = tex;
			}
			else if (type == typeof(AssetBundleManifest))
			{
				obj = new AssetBundleManifest(new TextAsset(bytes).text);
			}
			else if (typeof(ScriptableObject).IsAssignableFrom(type))
			{
				obj = ScriptableObject.CreateInstance(type);
				JsonUtility.FromJsonOverwrite(new TextAsset(bytes).text, obj);
			}
			if (obj != null) obj.name = name;
			return obj;
		}
	}

	public static class JsonUtility
	{
		// Fields only, public or [SerializeField], as Unity serializes them.
		class FieldsOnly : DefaultContractResolver
		{
			protected override List<MemberInfo> GetSerializableMembers(Type objectType)
			{
				var fields = new List<MemberInfo>();
				for (var t = objectType; t != null && t != typeof(object); t = t.BaseType)
				{
					foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					{
						if (f.IsPublic ? !f.IsDefined(typeof(NonSerializedAttribute)) : f.IsDefined(typeof(SerializeField)))
							fields.Add(f);
					}
				}
				return fields;
			}

			protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
			{
				var p = base.CreateProperty(member, memberSerialization);
				p.Readable = p.Writable = true;
				return p;
			}
		}

		static readonly JsonSerializerSettings settings = new JsonSerializerSettings { ContractResolver = new FieldsOnly() };

		public static string ToJson(object obj) { return JsonConvert.SerializeObject(obj, settings); }
		public static T FromJson<T>(string json) { return JsonConvert.DeserializeObject<T>(json, settings); }
		public static void FromJsonOverwrite(string json, object objectToOverwrite) { JsonConvert.PopulateObject(json, objectToOverwrite, settings); }
	}
}
