/*
 * Wraps a Unity AsyncOperation as a T70L_Routine that starts when constructed. It polls isDone on
 * each Update and passes the finished operation to onComplete. The two-type variant also carries a
 * second value through to the callback.
 */
using UnityEngine;

public class T70L_AsyncOperation<T> : T70L_Routine where T : AsyncOperation {

    T o;
    System.Action<float> onProgress;
    System.Action<T> onComplete;

    public T70L_AsyncOperation(T o, System.Action<T> onComplete)
    {
        // A null operation only logs a warning, so the routine never starts and onComplete never
        // runs.
        if (o == null)
        {
            Debug.LogWarning("R2R_AsyncOperation : AsyncOperation should not be null!");
            return;
        }
        this.o = o;
        this.onComplete = onComplete;
        StartRoutine();
    }

    protected override void End()
    {
        if (onComplete != null)
        {
            onComplete(o);
        }
    }

    internal override void Update()
    {
        if (o.isDone)
        {
            EndRoutine();
            return;
        }

        if (onProgress != null)
        {
            onProgress(o.progress);
        }
    }
}


public class T70L_AsyncOperation<T1, T2> : T70L_Routine where T1 : AsyncOperation
{
    T1 o1;
    T2 o2;

    System.Action<float> onProgress;
    System.Action<T1, T2> onComplete;

    public T70L_AsyncOperation(T1 o1, T2 o2, System.Action<T1, T2> onComplete)
    {
        if (o1 == null || o2 == null)
        {
            Debug.LogWarning("R2R_AsyncOperation : AsyncOperation should not be null!");
            return;
        }
        this.o1 = o1;
        this.o2 = o2;
        this.onComplete = onComplete;
        StartRoutine();
    }

    protected override void End()
    {
        if (onComplete != null)
        {
            onComplete(o1, o2);
        }
    }

    internal override void Update()
    {
        // Only o1 is polled; o2 is handed to the callback unchanged.
        if (o1.isDone)
        {
            EndRoutine();
            return;
        }

        if (onProgress != null)
        {
            onProgress(o1.progress);
        }
    }
}
