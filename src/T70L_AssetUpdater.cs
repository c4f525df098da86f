/*
 * Chooses where one asset is loaded from and chains loaders until the asset has completed, failed,
 * or run out of places to try. StartLoad picks the first loader from the location flags on the
 * asset. Each loader's callback folds its result into the status bit flags through OnLoaderStop.
 * UpdateState then matches the combined status to start the next loader or call EndLoad. Remote
 * results for non-bundle assets with the Local flag are written to the local cache, and all
 * updaters share the static URL config for base paths.
 */
using System;
using System.IO;

using UnityEngine;

public class T70L_AssetUpdater
{
	/// <summary>
	/// Incremented by each constructor call, so updaterId values are handed out in creation order.
	/// </summary>
	internal static int COUNT = 0;
	/// <summary>
	/// Declared as T70L_URLConfig, so calls resolve to its hiding GetBasePath, which normalizes the
	/// paths.
	/// </summary>
	internal static T70L_URLConfig config = new T70L_URLConfig();

	internal int updaterId;

	[SerializeField]

	internal bool ended;
	[SerializeField]

	internal bool loaderChanged;
	[SerializeField]

	internal T70L_Loader loader;
	[SerializeField]

	internal T70L_Asset asset;
	[SerializeField]

	internal T70L_UpdateState status;

	public T70L_AssetUpdater(T70L_Asset asset)
	{
		updaterId = COUNT++;
		this.asset = asset;
		asset.stLoadTime = Time.realtimeSinceStartup;
		if (T70L_Log.ENABLE_LOG)
		{
			asset.log.updater = updaterId;
		}
	}

	#region Internal functionality
	/// <summary>
	/// The name that a web asset is saved under in the local cache and read back by T70L_FileIOLoader.
	/// </summary>
	internal static string GetLocalName(string assetId)
	{
		return assetId
			.Replace(":", string.Empty)
			.Replace("//", "/")
			.Replace(";", string.Empty)
			.Replace("?", string.Empty)
			.Replace("&", string.Empty)
			.Replace("%", string.Empty)
			.Replace("=", string.Empty);
	}

	void UpdateLocal()
	{
		//create the folder if it doesn't exist
		string fullPath = config.localPath + "/" + GetLocalName(asset.assetId);
		// Keeps everything up to and including the last '/', so slashes left in the local name
		// become subfolders that are created first.
		string path = fullPath.Substring(0, fullPath.LastIndexOf('/') + 1);
		if (!Directory.Exists(path))
		{
			Directory.CreateDirectory(path);
		}

		// WriteAllBytes replaces any file already cached under this name.
		File.WriteAllBytes(fullPath, asset.www.bytes);
	}

	internal void StartLoad()
	{
		asset.TriggerOnStart();

		// The AssetBundle flag takes precedence over every other location and ends the load
		// directly, bypassing UpdateState.
		if (check_AssetBundle)
		{
			LoadAssetBundle();
		}
		else
		{
			//prevent asset bundle to be cached to local storage
			if (asset.typeT == typeof(AssetBundle) && asset.preferLocalContent)
			{
				asset.preferLocalContent = false;
			}

			// load local -> remote -> embed

			if (check_Web)
			{
				// With both Web and Local set, the first stage passes false for error, so a
				// failure goes to UpdateState to pick the next stage instead of being reported.
				if (check_Local)
				{
					if (asset.preferLocalContent)
					{
						status |= T70L_UpdateState.Local;
						LoadLocal(true, false);
					}
					else
					{
						status |= T70L_UpdateState.Remote;
						LoadRemote(true, false);
					}
				}
				else
				{
					status |= T70L_UpdateState.Remote;
					// Errors are reported here only when no Resources or StreamingAssets fallback
					// exists to try next.
					LoadRemote(true, !(check_Resources || check_StreamingAssets));
				}
			}
			else if (check_Local)
			{
				status |= T70L_UpdateState.Local;
				LoadLocal(true, !(check_Resources || check_StreamingAssets));
			}
			else
			{
				LoadEmbed(true, true);
			}
		}
	}

	void TriggerProgress()
	{

	}

	void TriggerComplete(object data)
	{
		// Clears the CheckStatus bits and then sets Complete, so the bits a loader recorded under
		// that mask no longer show.
		status = ((status & ~T70L_UpdateState.CheckStatus) | T70L_UpdateState.Complete);
		asset.TriggerOnComplete(data);
	}

	void TriggerError(bool critical, string message)
	{
		status = ((status & ~T70L_UpdateState.CheckStatus) | T70L_UpdateState.Error);
		asset.TriggerOnError(message);
	}

	void EndLoad()
	{
		ended = true;
		loader = null;
	}

	bool check_Resources
	{
		get { return ((asset.location & T70L_AssetLocation.Resources) > 0); }
	}

	bool check_StreamingAssets
	{
		get { return ((asset.location & T70L_AssetLocation.StreamingAssets) > 0); }
	}

	bool check_Web
	{
		get { return ((asset.location & T70L_AssetLocation.Web) > 0); }
	}

	bool check_AssetBundle
	{
		get { return ((asset.location & T70L_AssetLocation.AssetBundle) > 0); }
	}

	bool check_Local
	{
		get { return ((asset.location & T70L_AssetLocation.Local) > 0); }
	}

	string GetBasePath(T70L_AssetLocation loc)
	{
		// A per-asset custom URL wins; a null or empty result falls back to the shared config.
		string path = asset.customURL != null ? asset.customURL.GetBasePath(loc) : null;
		if (string.IsNullOrEmpty(path))
		{
			path = config.GetBasePath(loc);
		}
		if (asset.typeT == typeof(AssetBundle) && loc == T70L_AssetLocation.Web)
		{
			path += T70L_Unity.PlatformName + "/";
		}
		return path;
	}

	void OnLoaderStop(T70L_UpdateState mask, T70L_UpdateState value)
	{
		// Clears the bits in mask, then sets those in value, and lets UpdateState choose what runs
		// next.
		status = (status & ~mask) | value;
		UpdateState();
	}

	void LoadLocal(bool complete, bool error)
	{
		if (!check_Local)
		{
			// With no Local flag, the stage is marked as failed so UpdateState can move on at
			// once.
			status |= T70L_UpdateState.BL2;
			UpdateState();
			return;
		}

		status |= T70L_UpdateState.BL0;
		loaderChanged = true;

		if (T70L_Log.ENABLE_LOG)
		{
			if (asset.log == null)
				asset.CreateLog(updaterId);
			asset.log.location = T70L_LogLocation.Local;
		}

		loader = new T70L_FileIOLoader()
		{
			onComplete = (data) =>
			{
				// OnLoaderStop runs first, so the next stage is chosen before the completion
				// callback fires.
				OnLoaderStop(T70L_UpdateState.BL2, T70L_UpdateState.BL1);
				if (complete)
				{
					TriggerComplete(data);
				}
			},
			onError = (critical, message) =>
			{
				OnLoaderStop(T70L_UpdateState.BL2, T70L_UpdateState.BL2);
				if (error)
				{
					TriggerError(critical, message);
				}
			}
		}.Init(asset, GetBasePath(T70L_AssetLocation.Local));
	}

	void LoadAssetBundle()
	{
		status |= T70L_UpdateState.AssetBundle;
		loaderChanged = true;

		if (T70L_Log.ENABLE_LOG)
		{
			if (asset.log == null)
				asset.CreateLog(updaterId);
			asset.log.location = T70L_LogLocation.AssetBundle;
		}

		loader = new T70L_AssetBundleLoader()
		{
			onComplete = (data) =>
			{
				// Bundles have no fallback, so success or failure both end the load here.
				TriggerComplete(data);
				EndLoad();
			},
			onError = (critical, message) =>
			{
				TriggerError(critical, message);
				EndLoad();
			}
		}.Init(asset, GetBasePath(T70L_AssetLocation.AssetBundle));
	}

	void LoadRemote(bool canComplete, bool canError)
	{
		if (!check_Web)
		{
			status |= T70L_UpdateState.BR2;
			UpdateState();
			return;
		}

		status |= T70L_UpdateState.BR0;
		loaderChanged = true;

		if (T70L_Log.ENABLE_LOG)
		{
			if (asset.log == null)
				asset.CreateLog(updaterId);
			asset.log.location = T70L_LogLocation.Web;
		}

		loader = new T70L_WebLoader()
		{
			onComplete = (data) =>
			{
				OnLoaderStop(T70L_UpdateState.BR2, T70L_UpdateState.BR1);
				// A web result is copied to the local cache unless it is an asset bundle or the
				// Local flag is off.
				if (asset.typeT != typeof(AssetBundle) && check_Local)
				{
					UpdateLocal();
				}
				if (canComplete)
				{
					TriggerComplete(data);
				}
			},
			onError = (critical, message) =>
			{
				OnLoaderStop(T70L_UpdateState.BR2, T70L_UpdateState.BR2);
				if (canError)
				{
					TriggerError(critical, message);
				}
			}
		}.Init(asset, GetBasePath(T70L_AssetLocation.Web));
	}

	void LoadEmbed(bool complete, bool error)
	{
		var res = check_Resources;
		var str = check_StreamingAssets;

		// Resources wins over StreamingAssets when both are set; StreamingAssets are read through
		// the web loader with the streaming path as base.
		if (res) loader = new T70L_ResourcesLoader();
		else if (str) loader = new T70L_WebLoader();
		else
		{
			status |= T70L_UpdateState.E2;
			UpdateState();
			return;
		}

		status |= T70L_UpdateState.E0;
		loaderChanged = true;

		if (res && str)
		{
			Debug.LogWarning("Asset can not be in both place Resources & Streaming Assets ? What the different, then?" +
				"\nWhy bother moving from StreamingAssets to Resources or vice versal?");
		}

		if (T70L_Log.ENABLE_LOG)
		{
			if (asset.log == null)
				asset.CreateLog(updaterId);
			asset.log.location = res ? T70L_LogLocation.Resources : T70L_LogLocation.StreamingAssets;
		}

		// Resources loads get an empty base path, so the url is the asset id alone.
		loader.Init(asset, res ? string.Empty : GetBasePath(T70L_AssetLocation.StreamingAssets));
		loader.onComplete = (data) =>
		{
			OnLoaderStop(T70L_UpdateState.E2, T70L_UpdateState.E1);
			if (complete)
			{
				TriggerComplete(data);
			}
		};
		loader.onError = (critical, message) =>
		{
			OnLoaderStop(T70L_UpdateState.E2, T70L_UpdateState.E2);
			if (error)
			{
				TriggerError(critical, message);
			}
		};
	}

	void UpdateState()
	{
		// The switch matches the whole combined status, so any combination without its own case
		// falls to default, which warns and ends the load.
		switch (status)
		{
			case T70L_UpdateState.L1:
				// The asset has already completed from the first stage, so this remote load passes
				// false for both complete and error.
				LoadRemote(false, false);
				break;
			case T70L_UpdateState.L1_R1:
				EndLoad();
				break;
			case T70L_UpdateState.L1_R2:
				EndLoad();
				break;
			case T70L_UpdateState.L2:
				// Errors from the embedded load are reported only when no web stage remains to try
				// afterwards.
				LoadEmbed(true, !check_Web);
				break;
			case T70L_UpdateState.L2_E1:
				LoadRemote(false, false);
				break;
			case T70L_UpdateState.L2_E1_R1:
				EndLoad();
				break;
			case T70L_UpdateState.L2_E1_R2:
				EndLoad();
				break;
			case T70L_UpdateState.L2_E2:
				LoadRemote(true, true);
				break;
			case T70L_UpdateState.L2_E2_R1:
				EndLoad();
				break;
			case T70L_UpdateState.L2_E2_R2:
				EndLoad();
				break;
			case T70L_UpdateState.R1:
				EndLoad();
				break;
			case T70L_UpdateState.R2:
				// After a remote failure, local is tried and reports errors only if no embedded
				// location follows it.
				LoadLocal(true, !(check_Resources || check_StreamingAssets));
				break;
			case T70L_UpdateState.T70L_L1:
				EndLoad();
				break;
			case T70L_UpdateState.T70L_L2:
				LoadEmbed(true, true);
				break;
			case T70L_UpdateState.T70L_L2_E1:
				EndLoad();
				break;
			case T70L_UpdateState.T70L_L2_E2:
				EndLoad();
				break;
			case T70L_UpdateState.E1:
				EndLoad();
				break;
			case T70L_UpdateState.E2:
				EndLoad();
				break;
			default:
				Debug.LogWarning(asset.assetId + " Unsupported state : " + status);
				EndLoad();
				break;
		}
	}
	#endregion
}
