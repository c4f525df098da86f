// A stand-in for the Unity engine, not the engine: its objects, their lifecycle and the host's frames,
// with only what the game's scripts, the example and the tests call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public enum HideFlags { None = 0, DontSave = 52 }

	public class Object
	{
		public string name { get; set; }
		public HideFlags hideFlags { get; set; }
		internal bool destroyed;

		static bool Alive(Object o) { return !ReferenceEquals(o, null) && !o.destroyed; }

		// A destroyed object compares equal to null, as in Unity.
		public static implicit operator bool(Object o) { return Alive(o); }
		public static bool operator ==(Object a, Object b) { return Alive(a) || Alive(b) ? ReferenceEquals(a, b) : true; }
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public override bool Equals(object o) { return ReferenceEquals(this, o); }
		public override int GetHashCode() { return base.GetHashCode(); }

		internal virtual Object Clone() { return (Object)MemberwiseClone(); }

		public static T Instantiate<T>(T original) where T : Object { return (T)original.Clone(); }

		public static void Destroy(Object obj)
		{
			if (!Alive(obj)) return;
			obj.destroyed = true;
			var go = obj as GameObject;
			if (go != null)
			{
				GameObject.scene.Remove(go);
				foreach (var c in go.components) c.destroyed = true;
			}
			var comp = obj as Component;
			if (comp != null) comp.gameObject.components.Remove(comp);
		}

		// There is one scene and nothing unloads it.
		public static void DontDestroyOnLoad(Object target) { }
	}

	public sealed class GameObject : Object
	{
		// Every GameObject that is made belongs to the one scene that the host runs.
		internal static readonly List<GameObject> scene = new List<GameObject>();
		internal List<Component> components = new List<Component>();
		bool active = true;

		public Transform transform { get; private set; }
		public bool activeSelf { get { return active; } }

		public GameObject(string name = null)
		{
			this.name = name;
			scene.Add(this);
			transform = AddComponent<Transform>();
		}

		// Awake waits until the object is active, so a host can set fields first, as a scene does.
		public T AddComponent<T>() where T : Component, new()
		{
			var c = new T();
			c.gameObject = this;
			components.Add(c);
			if (active) Wake(c);
			return c;
		}

		static void Wake(Component c)
		{
			var b = c as MonoBehaviour;
			if (b == null) return;
			if (!b.awoken)
			{
				b.awoken = true;
				b.Call("Awake");
			}
			if (b) b.Call("OnEnable");
		}

		public void SetActive(bool value)
		{
			if (active == value) return;
			active = value;
			foreach (var c in components.ToArray())
			{
				if (value) Wake(c);
				else if (c is MonoBehaviour) ((MonoBehaviour)c).Call("OnDisable");
			}
		}

		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }

		public Component GetComponent(Type type)
		{
			foreach (var c in components)
				if (type.IsInstanceOfType(c)) return c;
			return null;
		}

		// Copies the object with its components and their field values; the copy wakes if active.
		internal override Object Clone()
		{
			var go = (GameObject)MemberwiseClone();
			go.name = name + "(Clone)";
			go.components = new List<Component>();
			foreach (var c in components)
			{
				var copy = (Component)c.Clone();
				copy.gameObject = go;
				var b = copy as MonoBehaviour;
				if (b != null) b.awoken = b.started = false;
				go.components.Add(copy);
				if (c == transform) go.transform = (Transform)copy;
			}
			scene.Add(go);
			if (active)
				foreach (var c in go.components.ToArray()) Wake(c);
			return go;
		}
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }
		public Transform transform { get { return gameObject.transform; } }
		public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
	}

	public class Transform : Component
	{
		public Vector3 position;
		public Transform parent { get; private set; }
		public void SetParent(Transform parent, bool worldPositionStays) { this.parent = parent; }
	}

	public class MonoBehaviour : Component
	{
		internal bool awoken, started;

		// Unity finds its messages (Awake, OnEnable, Start, Update, OnDisable) by name.
		internal void Call(string message)
		{
			for (var t = GetType(); t != typeof(MonoBehaviour); t = t.BaseType)
			{
				var m = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
				if (m != null)
				{
					((Action)Delegate.CreateDelegate(typeof(Action), this, m))();
					return;
				}
			}
		}

		internal void Tick()
		{
			if (!started)
			{
				started = true;
				Call("Start");
			}
			if (this) Call("Update");
		}

		// Runs to the first yield at once, then on the host's frames.
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			var c = new Coroutine(this, routine);
			if (c.Step()) Host.coroutines.Add(c);
			return c;
		}
	}

	public sealed class Coroutine
	{
		readonly MonoBehaviour owner;
		readonly IEnumerator routine;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine)
		{
			this.owner = owner;
			this.routine = routine;
		}

		// False once the routine has ended or its owner is gone.
		internal bool Step()
		{
			if (!owner) return false;
			var wait = routine.Current as CustomYieldInstruction;
			return (wait != null && wait.keepWaiting) || routine.MoveNext();
		}
	}

	public class ScriptableObject : Object
	{
		public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }
		public static ScriptableObject CreateInstance(Type type) { return (ScriptableObject)Activator.CreateInstance(type, true); }
	}

	// The host's part: the example and the tests run the scene's frames through it.
	public static class Host
	{
		internal static readonly List<Coroutine> coroutines = new List<Coroutine>();

		// Every active component's Update (after its Start), then every coroutine that no longer waits.
		public static void RunFrame()
		{
			foreach (var go in GameObject.scene.ToArray())
			{
				if (!go.activeSelf) continue;
				foreach (var c in go.components.ToArray())
				{
					var b = c as MonoBehaviour;
					if (b && b.gameObject.activeSelf) b.Tick();
				}
			}
			foreach (var c in coroutines.ToArray())
				if (!c.Step()) coroutines.Remove(c);
		}
	}
}
