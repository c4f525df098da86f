/*
 * Holds cached objects by weak reference, keyed by string. A bounded list keeps strong references
 * to the most recently set or read objects, so those stay alive while the rest can be collected.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class T70L_Cache
{
	string id;

	int size;

	List<object> list;

	Dictionary<string, WeakReference> dict;

	public T70L_Cache(string id, int size)
	{
		this.id = id;
		this.size = size;
		list = new List<object>();
		dict = new Dictionary<string, WeakReference>();
	}

	/// <summary>
	/// Moves obj to the newest end of the strong list, first dropping the oldest entry when a new
	/// object meets a full list. Example with size 2: [a,b] read c gives [b,c].
	/// </summary>
	void Prioritize(object obj)
	{
		int i = list.IndexOf(obj);
		// Nothing to do for the most recent entry, or in a cache of size 0, which holds no strong
		// references.
		if ((i != -1 && i == list.Count - 1) || size <= 0)
			return;

		if (i == -1)
		{
			if (list.Count >= size)
			{
				list.RemoveAt(0);
			}
		}
		else
		{
			list.RemoveAt(i);
		}

		list.Add(obj);
	}

	public T Get<T>(string id) where T : class
	{
		return (T)this[id];
	}

	public void Add(string id, object obj)
	{
		// Stores only the weak reference and nothing in the strong list, so the object lives only
		// as long as other code holds it.
		dict.Add(id, new WeakReference(obj));
	}

	public object this[string key]
	{
		get
		{
			if (string.IsNullOrEmpty(key))
			{
				Debug.LogWarning("key should not be null or empty");
				return null;
			}

			WeakReference weakRef;
			if (!dict.TryGetValue(key, out weakRef))
			{
				return null;
			}

			if (!weakRef.IsAlive)
			{
				// Entries whose object was collected are dropped on read.
				dict.Remove(key);
				return null;
			}

			object obj = weakRef.Target;
			Prioritize(obj);

			return obj;
		}
		set
		{
			if (string.IsNullOrEmpty(key))
			{
				Debug.LogWarning("key should not be null or empty");
				return;
			}

			WeakReference weakRef;
			if (!dict.TryGetValue(key, out weakRef))
			{
				// Only new keys are stored; setting a key that already exists leaves its entry
				// unchanged.
				dict.Add(key, new WeakReference(value));
				if (list.Count >= size)
				{
					list.RemoveAt(0);
				}
				list.Add(value);
			}
		}
	}
}
