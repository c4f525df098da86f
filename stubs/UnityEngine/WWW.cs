// A stand-in for the Unity engine, not the engine: WWW reads its url for real, in the background
// (http and https, file:// and a plain path), with only what the game's scripts call.
using System;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWW : CustomYieldInstruction
	{
		static readonly HttpClient http = new HttpClient();

		readonly Task<byte[]> read;
		string failure;

		public string url { get; private set; }

		public WWW(string url)
		{
			this.url = url;
			read = Task.Run(() => Read(url));
		}

		/// <summary>
		/// The hash is ignored and nothing is cached, unlike Unity, which keeps a copy per hash.
		/// </summary>
		public static WWW LoadFromCacheOrDownload(string url, Hash128 hash) { return new WWW(url); }

		async Task<byte[]> Read(string url)
		{
			try
			{
				if (url.StartsWith("http://") || url.StartsWith("https://"))
				{
					using (var response = await http.GetAsync(url))
					{
						if (!response.IsSuccessStatusCode)
							failure = (int)response.StatusCode + " " + response.ReasonPhrase;
						return await response.Content.ReadAsByteArrayAsync();
					}
				}
				return File.ReadAllBytes(url.StartsWith("file://") ? new Uri(url).LocalPath : url);
			}
			catch (Exception e)
			{
				failure = e.Message;
				return new byte[0];
			}
		}

		public bool isDone { get { return read.IsCompleted; } }
		/// <summary>
		/// Only 0 or 1 here, unlike Unity's gradual progress.
		/// </summary>
		public float progress { get { return isDone ? 1f : 0f; } }
		public override bool keepWaiting { get { return !isDone; } }

		public string error { get { return isDone ? failure : null; } }
		public byte[] bytes { get { return isDone ? read.Result : new byte[0]; } }
		public string text { get { return Encoding.UTF8.GetString(bytes); } }
		public AssetBundle assetBundle { get { return AssetBundle.LoadFromMemory(bytes); } }
		public AudioClip GetAudioClip() { return new AudioClip { name = url }; }

		public Texture2D texture
		{
			get
			{
				var tex = new Texture2D(8, 8);
				tex.LoadImage(bytes);
				return tex;
			}
		}
	}
}
