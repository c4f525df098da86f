/*
 * Lifecycle base for T70L_Loader<,> and the other routine helpers. StartRoutine lists the object
 * in BRAVOLIA_Loader.routines and calls Start once canStartRoutine allows it. EndRoutine unlists
 * it, marks it ended and calls End. As a CustomYieldInstruction it keeps a coroutine waiting until
 * it has ended.
 */
using System.Collections.Generic;
using UnityEngine;

public class T70L_Routine : CustomYieldInstruction {
	internal bool _ended;
	internal bool _started;
	internal bool _willStart;

	public T70L_Routine () {
	}

	protected virtual bool canStartRoutine { get { return true; } }

	internal void StartRoutine () {
		if (_started) {
			Debug.LogWarning ("Something wrong! Routine has already started!");
			return;
		}

		if (_ended) {
			Debug.LogWarning ("Something wrong! Routine has been ended!");
			return;
		}

		//when we tring to start a routine, we push it into list
		if (!_willStart) {
			if (BRAVOLIA_Loader.routines.Contains (this)) {
				Debug.LogWarning ("Something wrong! routines contains me already!");
			}
			BRAVOLIA_Loader.routines.Add (this);
		}

		// A refused routine stays listed with _willStart set, and calling StartRoutine again
		// retries it without adding it twice.
		if (!canStartRoutine) {
			_willStart = true;
			return;
		}

		_willStart = false;
		_started = true;
		Start ();
	}

	internal void EndRoutine () {
		if (!_started) {
			Debug.LogWarning ("Something wrong! Routine not yet started!");
			return;
		}

		if (_ended) {
			Debug.LogWarning ("Something wrong! Routine has been ended!");
			return;
		}

		BRAVOLIA_Loader.routines.Remove (this);
		_ended = true;

		End ();
	}

	protected virtual void Start () {
	}

	protected virtual void End () {
		if (!_ended) {
			Debug.LogWarning ("Should not call End() directly, call EndRoutine() instead!");
		}
	}

	internal virtual void Update () { }

	public override bool keepWaiting {
		get {
			return !_ended;
		}
	}
}
