using System;
using System.Collections.Generic;

public enum T70L_ProcessStatus
{
	None,
	Dependency,
	Progress,
	Complete,
	Error
}

/// <summary>
/// A load that reports its start, progress, completion or error, and tells the processes that depend
/// on it of each change of its status.
/// </summary>
public class T70L_Process
{
	internal T70L_ProcessStatus _status;
	internal Dictionary<T70L_Process, bool> _children = new Dictionary<T70L_Process, bool>();
	internal List<T70L_Process> _parents = new List<T70L_Process>();
	internal int _wLoaded;
	internal int _wTotal;
	bool _progressPending;

	internal Action<float> onProgress;
	internal Action<object> onComplete;
	internal Action<string> onError;

	public float progress;

	public T70L_ProcessStatus status
	{
		get { return _status; }
	}

	public bool isProgress
	{
		get { return _status == T70L_ProcessStatus.Progress || _status == T70L_ProcessStatus.Dependency; }
	}

	public bool isDone
	{
		get { return _status == T70L_ProcessStatus.Complete || _status == T70L_ProcessStatus.Error; }
	}

	public bool isError
	{
		get { return _status == T70L_ProcessStatus.Error; }
	}

	/// <summary>
	/// A needed child that fails fails this process; the child reports each change of its status here.
	/// </summary>
	internal void AddDependency(T70L_Process child, bool needed)
	{
		_children[child] = needed;
		child._parents.Add(this);
	}

	internal virtual void OnChildrenStatus(T70L_Process d)
	{
	}

	void NotifyParents()
	{
		foreach (var parent in _parents.ToArray())
		{
			parent.OnChildrenStatus(this);
		}
	}

	internal void TriggerOnStart()
	{
		_status = T70L_ProcessStatus.Progress;
		NotifyParents();
	}

	/// <summary>
	/// A delayed report comes once, after delay seconds, however many are asked for meanwhile.
	/// </summary>
	internal void TriggerOnProgress(bool delayed, float delay)
	{
		if (delayed)
		{
			if (_progressPending) return;
			_progressPending = true;
			gc.Async.Call(() =>
			{
				_progressPending = false;
				TriggerOnProgress(false, 0);
			}, delay);
			return;
		}

		CalculateProgress();
		if (onProgress != null)
		{
			onProgress(progress);
		}
	}

	internal virtual void TriggerOnComplete(object data)
	{
		_status = T70L_ProcessStatus.Complete;
		if (onComplete != null)
		{
			onComplete(data);
		}
		NotifyParents();
	}

	internal void TriggerOnError(string message)
	{
		_status = T70L_ProcessStatus.Error;
		if (onError != null)
		{
			onError(message);
		}
		NotifyParents();
	}

	/// <summary>
	/// Counts the children that are done against all of them; a process without children is whole.
	/// </summary>
	internal void CalculateProgress()
	{
		_wLoaded = 0;
		_wTotal = _children.Count;
		foreach (var child in _children.Keys)
		{
			if (child.isDone) _wLoaded++;
		}
		progress = _wTotal == 0 ? 1f : (float)_wLoaded / _wTotal;
	}
}
