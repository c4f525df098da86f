/*
 * Ends after nFrame Update calls, at least one, then runs the callback; for example nFrame 3 ends
 * on the third Update.
 */
using UnityEngine;

// 开启一个协程 - 停止 N 帧 - 然后回调；

public class T70L_WaitNFrame : T70L_Routine {

    int nFrame;
    System.Action onComplete;

    public T70L_WaitNFrame (System.Action onComplete) {
		nFrame = 1;
		this.onComplete = onComplete;
		StartRoutine();
	}

	public T70L_WaitNFrame (int nFrame,System.Action onComplete) {
        this.nFrame = Mathf.Max(1,nFrame);
		this.onComplete = onComplete;
		StartRoutine();
	}

	protected override void End () {
		base.End();
		if ( onComplete != null ) {
			onComplete();
		}
	}

	internal override void Update () {
		nFrame--;

		if(nFrame <= 0) {

			EndRoutine();
		}
    }
}
