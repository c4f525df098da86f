/*
 * Start creates the request from the url unless one was passed in. Update reports progress until
 * it is done. End converts the response into T with LoadDataT before the base class calls
 * onComplete or onError.
 */
using UnityEngine;

/// <summary>
/// Wrapper for url.
/// 
/// 1 - Counting.
/// 2 - onStart, onProgress, onComplete, onError
/// </summary>
public class T70L_WWW<T> : T70L_Loader<T, T70L_WWW<T>> {

	private string url;
	private WWW www;

	/// <summary>
	/// With startRoutine false the caller must call StartRoutine itself, so callbacks can be
	/// attached first.
	/// </summary>
	public T70L_WWW (string url,bool startRoutine=false) {
		this.url = url;
        if (startRoutine) StartRoutine();
    }

    public T70L_WWW(WWW www)
    {
        if (www == null)
        {
            Debug.LogWarning("R2R_WWW : www should not be null!");
        }
        this.www = www;
        StartRoutine();
    }

	internal bool LoadDataT () {
		if (!string.IsNullOrEmpty(www.error)) {
			error = www.error + "\n" + www.url;
			Debug.LogWarning("Error loading dataT : " + error);
			return false;
		}

		System.Type inT = typeof(T);
		if (inT == typeof(string)) {
			dataT = (T)(object)www.text;
			return true;
		}
		if (inT == typeof(AudioClip)) {
			dataT = (T)(object)www.GetAudioClip ();
			return true;
		}
		if (inT == typeof(byte[])) {
			dataT = (T)(object)www.bytes;
			return true;
		}
		if (inT == typeof(Texture2D)) {
			dataT = (T)(object)www.texture;
			return true;
		}
		if (inT == typeof(AssetBundle)) {
			dataT = (T)(object)www.assetBundle;
			return true;
		}

		error = "Unsupport loading files of type <" + inT + ">";

		return false;
	}

	// -----------------------------------

	protected override void Start () {
		if (www == null) {
			www = new WWW (url);
		}

		base.Start ();
	}

	protected override void End () {
		LoadDataT ();

		base.End ();
		www = null;
	}

	internal override void Update () {
		if (www.isDone) {
			// The counter slot is freed as soon as the transfer finishes, before End runs the
			// conversion and callbacks.
			ReturnCounter ();
			EndRoutine ();
			return;
		}

		if (onProgress != null) {
			onProgress (www.progress);
		}
	}
}
