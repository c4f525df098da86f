public enum T70L_LogStatus
{
	START,
	COMPLETE,
	ERROR
}

public enum T70L_LogLocation
{
	Local,
	Web,
	AssetBundle,
	Resources,
	StreamingAssets
}

/// <summary>
/// What one loader of an asset did: where, from which url, when, and how it ended.
/// </summary>
public class T70L_Log
{
	internal static bool ENABLE_LOG = true;
	internal static bool needSort;

	public int updater;
	public T70L_LogLocation location;
	public string url;
	public string loader;
	public float startTime;
	public float finishTime;
	public T70L_LogStatus status;
	public float progress;
	public string errorMessage;
}
