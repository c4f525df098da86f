/*
 * Groups assets into nestable loads that finish together. BeginGroup pushes a group onto a static
 * stack and makes it a child of the group below it. Assets registered while a group is on top
 * become its children. A group completes when its children's loaded weight reaches the total,
 * passing a dictionary of loaded data by id.
 */
using System.Collections.Generic;

using UnityEngine;

public class T70L_Group : T70L_Process
{
	const float GROUP_PROGRESS_DELAY = 0.1f;

	/// <summary>
	/// A name reused in BeginGroup replaces the earlier group in this map.
	/// </summary>
	static Dictionary<string, T70L_Group> groupMap = new Dictionary<string, T70L_Group>();
	static List<T70L_Group> openedGroups = new List<T70L_Group>();

	internal Dictionary<string, object> loadedDict;

	public int internalId;
	public string groupName
	{
		get;
		internal set;
	}

	public T70L_Group Set_OnProgress(System.Action<float> callback)
	{
		onProgress = callback;
		return this;
	}

	public T70L_Group Set_OnComplete(System.Action<Dictionary<string, object>> callback)
	{
		// The caller's callback gets the object cast back to the dictionary that OnChildrenStatus
		// completes with.
		onComplete = data => callback((Dictionary<string, object>)data);
		return this;
	}

	public T70L_Group Set_OnError(System.Action<string> callback)
	{
		onError = callback;
		return this;
	}

	public static T70L_Group GetGroup(string groupName)
	{
		T70L_Group r = null;
		groupMap.TryGetValue(groupName, out r);
		return r;
	}

	public static T70L_Group BeginGroup(string groupName = null)
	{
		T70L_Group newGroup = new T70L_Group()
		{
			groupName = groupName
		};

		if (!string.IsNullOrEmpty(groupName))
		{
			groupMap[groupName] = newGroup;
		}

		var last = openedGroups.Count-1;
		if (last >= 0)
		{
			// Nested groups are added with false and assets with true; that flag comes back as
			// needed in OnChildrenStatus.
			openedGroups[last].AddDependency(newGroup, false);
		}
		openedGroups.Add(newGroup);
		return newGroup;
	}

	public static void EndGroup(string verifyGroupName = null)
	{
		if (openedGroups.Count == 0)
		{
			return;
		}

		var last = openedGroups.Count-1;
		var group = last >= 0 ? openedGroups[last] : null;
		if (group == null)
		{
			Debug.LogWarning("EndGroup failed, no group being openned + \n" + verifyGroupName);
			return;
		}

		// A name mismatch only warns; the top group is still removed.
		if (!string.IsNullOrEmpty(verifyGroupName) && group.groupName != verifyGroupName)
		{
			Debug.LogWarning("Begin/End Group not matched !\n Expecting to End group with name <" + verifyGroupName + "> but the last opened group was <" + group.groupName + ">");
		}

		openedGroups.RemoveAt(last);
	}

	#region internal functions
	internal static void Add(T70L_Asset asset)
	{
		var last = openedGroups.Count;
		if (last == 0)
		{
			return;
		}
		openedGroups[last-1].AddDependency(asset, true);
	}

	internal static void AddLoaded(string id, object data)
	{
		var last = openedGroups.Count;
		if (last == 0)
		{
			return;
		}
		openedGroups[last-1].AddLoadedContent(id, data);
	}

	internal void AddLoadedContent(string url, object data)
	{
		// Content added while the group is open is kept for its completion; a repeated url keeps the
		// last data.
		if (loadedDict == null) loadedDict = new Dictionary<string, object>();
		loadedDict[url] = data;
	}

	internal override void OnChildrenStatus(T70L_Process d)
	{
		if (isDone) return;

		// The first child event starts the group: weights reset, status moves to Dependency, and
		// progress is reported at zero.
		if (status == T70L_ProcessStatus.None)
		{
			TriggerOnStart();
			_wLoaded = 0;
			_wTotal = 0;
			_status = T70L_ProcessStatus.Dependency;
			TriggerOnProgress(false, 0);
		}

		if (d.isProgress)
		{
			// Progress from a child is passed on with GROUP_PROGRESS_DELAY as its delay argument.
			TriggerOnProgress(true, GROUP_PROGRESS_DELAY);
		}
		else if (d.isDone)
		{
			bool needed;

			if (_children.TryGetValue(d, out needed))
			{
				// Only children stored with needed true fail the whole group when they end in
				// error.
				if (needed && d.isError)
				{
					TriggerOnError("OnDependencyStatus() - Failed to load important asset \n" + d + "\n in group \n" + this);
					return;
				}
					
				CalculateProgress();

				if (_wLoaded == _wTotal)
				{
					TriggerOnProgress(false, 0);
					if (loadedDict == null) loadedDict = new Dictionary<string, object>();
					foreach (var pair in _children)
					{
						var asset = pair.Key as T70L_Asset;
						if (asset != null)
						{
							// Keys use localId when set, else assetId; of two children with the same
							// key the last one's data is kept.
							loadedDict[asset.localId ?? asset.assetId] = asset.loadedData;
						}
					}
					TriggerOnComplete(loadedDict);
				}
			}
			else
			{
				Debug.LogWarning("OnDependencyStatus() - Something wrong \n" + d + "\n not found in _dependencies of \n" + this);
			}
		}
	}
	#endregion
}
