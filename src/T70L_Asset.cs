/*
 * Describes one asset load: its id, source flags, target type and settings, and, once loaded, its
 * data. The generic subclass fixes the type from T and wraps typed callbacks into the base
 * process's object callbacks, returning itself so calls chain.
 */
using System;
using UnityEngine;

/// <summary>
/// Each value is its own bit, so sources combine, e.g. Web | Local is 20.
/// </summary>
[Flags]
public enum T70L_AssetLocation
{
	Resources = 1,
	StreamingAssets = 2,
	Web = 4,
	AssetBundle = 8,
	Local = 16
}

/// <summary>
/// One asset to load: where from, as which type, and what its loaders found.
/// </summary>
public class T70L_Asset : T70L_Process
{
	public string assetId;
	public string localId;
	public string url;
	public string basePath;
	public Type typeT;
	public T70L_AssetLocation location;
	public bool preferLocalContent;
	public T70L_CustomURL customURL;
	public Hash128? hash128;
	public int priority;

	internal WWW www;
	internal Texture2D tempTex;
	internal float stLoadTime;
	internal object loadedData;
	internal T70L_Log log;

	public T70L_Asset(string assetId, T70L_AssetLocation location, Type typeT)
	{
		this.assetId = assetId;
		this.location = location;
		this.typeT = typeT;
		if (T70L_Log.ENABLE_LOG)
		{
			CreateLog(-1);
		}
	}

	internal void CreateLog(int updater)
	{
		log = new T70L_Log()
		{
			updater = updater
		};
	}

	internal override void TriggerOnComplete(object data)
	{
		// Stored before the base runs the callbacks and notifies parents, so they can already read
		// loadedData.
		loadedData = data;
		base.TriggerOnComplete(data);
	}

	public override string ToString()
	{
		return typeT + " <" + assetId + "> from " + location;
	}
}

public class T70L_Asset<T> : T70L_Asset
{
	public T70L_Asset(string assetId, T70L_AssetLocation location) : base(assetId, location, typeof(T))
	{
	}

	public T70L_Asset<T> Set_OnComplete(Action<T> callback)
	{
		// Each call replaces the earlier callback rather than adding to it.
		onComplete = data => callback((T)data);
		return this;
	}

	public T70L_Asset<T> Set_OnError(Action<string> callback)
	{
		onError = callback;
		return this;
	}
}
