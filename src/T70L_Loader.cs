/*
 * Base for loaders that record the asset and its callbacks and build the asset's url in Init.
 * Loaders finish by calling TriggerComplete or TriggerError, which close and detach the asset's
 * log before invoking the callback.
 */
using System;
using System.Collections;

using UnityEngine;

public class T70L_Loader
{
	#region internal functionality

	internal T70L_Asset asset;
	internal Action<object> onComplete;
	internal Action<bool,string> onError;

	internal virtual string LoaderName
	{
		get { return null; }
	}

	public virtual T70L_Loader Init(T70L_Asset asset, string basePath)
	{
		this.asset = asset;
		// A null basePath is stored as empty; the url concatenation below also treats null as
		// empty, leaving just the asset id.
		asset.basePath = basePath ?? string.Empty;

		if (BRAVOLIA_Loader.IsAbsoluteURL(asset.assetId))
		{
			asset.url = asset.assetId;
		}
		else
		{
			asset.url = basePath + asset.assetId;
		}

		var log = asset.log;
		if (log != null)
		{
			log.url = asset.url;
			log.loader = LoaderName;
			log.startTime = Time.realtimeSinceStartup;
			log.status = T70L_LogStatus.START;
			log.progress = 0;
		}

		return this;
	}

	internal void TriggerError(bool critical, string message)
	{
		var log = asset.log;
		if (log != null)
		{
			log.finishTime = Time.realtimeSinceStartup;
			log.status = T70L_LogStatus.ERROR;
			log.progress = 0;
			log.errorMessage = message;
			// Detaching the log means later stages must create a fresh entry, as the updater does
			// when asset.log is null.
			asset.log = null;
			T70L_Log.needSort = true;
		}

		if (onError != null)
		{
			onError(critical, message);
		}
	}

	internal void TriggerComplete(object data)
	{
		var log = asset.log;
		if (log != null)
		{
			log.finishTime = Time.realtimeSinceStartup;
			log.status = T70L_LogStatus.COMPLETE;
			log.progress = 1;
			asset.log = null;
			T70L_Log.needSort = true;
		}

		if (onComplete != null)
		{
			onComplete(data);
		}
	}

	internal virtual IEnumerator Load()
	{
		// The default load does nothing beyond yielding once.
		yield return null;
	}
	#endregion
}
