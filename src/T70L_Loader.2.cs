/*
 * Base for routine-driven loaders: it counts running instances and holds the result or error. On
 * End it calls onComplete or onError, then onEnd. The setters return the derived type T1 so calls
 * can be chained.
 */
using UnityEngine;

public class T70L_Loader<T, T1> : T70L_Routine where T1 : class {
	
	/// <summary>
	/// Static fields of a generic class are separate for each T, T1 pair, so the limit of Loader_M
	/// = 5 running loaders applies to each concrete loader type on its own.
	/// </summary>
	internal static int Loader_N = 0;
	internal static int Loader_M = 5;

	public string error;
	public T dataT;

	internal System.Action onStart;
	internal System.Action<float> onProgress;
	internal System.Action<T> onComplete;
	internal System.Action<string> onError;
	internal System.Action onEnd;

	internal bool _hasReturnCounter;

	public T70L_Loader () { }

    protected override bool canStartRoutine { get { return Loader_N < Loader_M; } }

    /// <summary>
    /// Lets a subclass free its slot early; the flag stops End from decrementing the counter a
    /// second time.
    /// </summary>
    protected void ReturnCounter () {
		if (_hasReturnCounter) {
			return;
		}

		_hasReturnCounter = true;
		Loader_N -= 1;
	}

	public bool isDone {
		get {
			return _ended;
		}
	}

	public T1 SetOnStart (System.Action callback) {
		onStart = callback;
		return (T1)(object)this;
	}

	public T1 SetOnProgress (System.Action<float> callback) {
		onProgress = callback;
		return (T1)(object)this;
	}

	public T1 SetOnComplete (System.Action<T> callback) {
		onComplete = callback;
		return (T1)(object)this;
	}

	public T1 SetOnError (System.Action<string> callback) {
		onError = callback;
		return (T1)(object)this;
	}

	public T1 SetOnEnd (System.Action callback) {
		onEnd = callback;
		return (T1)(object)this;
	}

	protected override void Start () {

		Loader_N += 1;

		if (onStart != null) {
			onStart ();
		}
	}

	protected override void End () {
		if (!_hasReturnCounter) {
			_hasReturnCounter = true;
			Loader_N -= 1;
		}

		if (string.IsNullOrEmpty (error)) {
			if (onComplete != null) {
				onComplete (dataT);
			}
		} else {
			if (onError != null) {
				onError (error);
			}
		}

		if (onEnd != null) {
			onEnd ();
		}
	}
}
