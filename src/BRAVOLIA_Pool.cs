/*
 * Keeps named pools of GameObject clones made from prefab blueprints, reached through static
 * methods that go to one live instance. At Awake the inspector list is registered into a
 * string-keyed map. Get pops the most recently stored object or clones a new one, recording its
 * owning pool in a static object-to-pool map. Return pushes the object back and drops that record,
 * which is how Return without an id finds the right pool. During play, a coroutine clones each
 * pool's prewarm count in advance, one per pool per pass, yielding whenever a frame's time budget
 * is used up.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class BRAVOLIA_Pool : MonoBehaviour
{
    /// <summary>
    /// Set by Init on the first instance to wake; any later instance removes its own component in
    /// Awake, so this reference stays on the first one.
    /// </summary>
    static BRAVOLIA_Pool _api;

    #region Prefabpool (multi pool)

    [System.Serializable]
    public class PoolBase
    {
        /// <summary>
        /// Static and shared by every pool: maps each object currently handed out to the pool it
        /// came from. Get adds the entry and Return removes it, so an object must go back before it
        /// can be handed out again, since the map holds one entry per object.
        /// </summary>
        internal static Dictionary<Object, PoolBase> originPool = new Dictionary<Object, PoolBase>();

        [SerializeField]
        internal string id;
        public virtual string Id { get { return id; } }

        /// <summary>
        /// Count of clones still to make ahead of time. PrewarmOne lowers it by one per clone, and
        /// so does Get when it has to clone, so clones made on demand during warm-up reduce the
        /// remaining prewarm work.
        /// </summary>
        [Range(0, 100)]
        public int prewarm;

        /// <summary>
        /// Base does nothing; PoolT overrides it to allocate the list.
        /// </summary>
        internal virtual void Init()
        {
        }

        /// <summary>
        /// Base has nothing to clone, so the prewarm loop sees false.
        /// </summary>
        internal virtual bool PrewarmOne() { return false; }
    }

    [System.Serializable]
    public class PoolT<T> : PoolBase where T : Object
    {
        [SerializeField]
        internal T bluePrint;

        /// <summary>
        /// Not serialized, so it is rebuilt by Init at startup, or lazily by Get or Return if they
        /// run before Init.
        /// </summary>
        [System.NonSerialized]
        public List<T> pool;

        [SerializeField]
        internal HideFlags editorFlag = HideFlags.DontSave;

        /// <summary>
        /// Falls back to the blueprint's name when no id is set. For example, an empty id with a
        /// blueprint named "Coin" registers as "Coin".
        /// </summary>
        public override string Id { get { return string.IsNullOrEmpty(id) && bluePrint != null ? bluePrint.name : id; } }

        internal override void Init()
        {
            // Initial capacity is sized for the prewarm count: 0 gives 32, 20 gives 32, and 70
            // gives 128, so prewarming does not grow the list.
            pool = new List<T>(prewarm == 0 ? 32 : Mathf.NextPowerOfTwo(prewarm));
        }

        /// <summary>
        /// Base returns null; PoolPrefab supplies the real clone.
        /// </summary>
        internal virtual T CloneBluePrint()
        {
            return null;
        }

        /// <summary>
        /// Only the identity conversion is supported here. For any other type it warns and returns
        /// the default; PoolPrefab overrides it to map GameObjects to components.
        /// </summary>
        internal virtual T1 Convert<T1>(T obj) where T1 : Object
        {
            if (typeof(T1) == typeof(T))
                return (T1)(object)obj;
            Debug.LogWarning("Unsupported type convertion from " + typeof(T) + " --> " + typeof(T1));
            return default(T1);
        }

        /// <summary>
        /// Reverse direction of the conversion above, with the same rule: an identity cast or null.
        /// </summary>
        internal virtual T Convert<T1>(T1 obj) where T1 : Object
        {
            if (typeof(T1) == typeof(T))
                return (T)(object)obj;
            Debug.LogWarning("Unsupported type convertion from " + typeof(T1) + " --> " + typeof(T));
            return null;
        }

        /// <summary>
        /// The clone goes straight into the idle list and gets no originPool entry, because it has
        /// not been handed out.
        /// </summary>
        internal override bool PrewarmOne()
        {
            if (prewarm <= 0) return false;
            prewarm--;

            T clone = CloneBluePrint();
            pool.Add(clone);
            return true;
        }

        /// <summary>
        /// Works last-in first-out: the most recently returned object is reused first, and removing
        /// the tail avoids shifting the list.
        /// </summary>
        public virtual T Get()
        {
            if (pool == null) Init();

            T obj = null;
            if (pool.Count == 0)
            {
                // A clone made on demand counts toward the prewarm total, so the coroutine makes
                // one fewer.
                if (prewarm > 0) prewarm--;
                obj = CloneBluePrint();
                PoolBase.originPool.Add(obj, this);
                return obj;
            }

            int index = pool.Count - 1;
            obj = pool[index];
            pool.RemoveAt(index);
            PoolBase.originPool.Add(obj, this);
            return obj;
        }

        /// <summary>
        /// Any non-null object is accepted into the list. Removing the origin record is a no-op
        /// when none exists, as for an object that never came from Get.
        /// </summary>
        public virtual bool Return(T obj)
        {
            if (obj == null)
            {
                Debug.LogWarning("Returned Object should not be null!");
                return false;
            }

            if (pool == null) Init();

            pool.Add(obj);
            PoolBase.originPool.Remove(obj);
            return true;
        }

        /// <summary>
        /// Makes the list hold exactly n entries. Null or missing slots below n are filled from
        /// Get, and entries past n are returned from the tail. For example, with 5 items, slot 1
        /// null and n=3, slot 1 is filled, then items 4 and 3 are returned and removed. The static
        /// isReady gate means this needs the pool instance to be initialised.
        /// </summary>
        public List<T1> ResizeT<T1>(List<T1> list, int n) where T1 : Object
        {
            if (list == null)
            {
                list = new List<T1>();
            }
            if (!isReady)
            {
                Debug.LogWarning("Pool not ready!");
                return list;
            }


            int oldSize = list.Count;
            for (int i = 0; i < n; ++i)
            {
                T1 obj = i < oldSize ? list[i] : null;
                if (obj != null) continue;

                obj = Convert<T1>(Get());
                if (i < oldSize) list[i] = obj; else list.Add(obj);
            }
            // i starts at n - Count, so the loop runs Count - n times when the list is too long
            // and not at all otherwise.
            for (int i = n - list.Count; i < 0; ++i)
            {
                int index = list.Count - 1;
                var obj = list[index];
                if (obj != null) Return(Convert<T1>(obj));
                list.RemoveAt(index);
            }

            return list;
        }
    }

    [System.Serializable]
    public class PoolPrefab : PoolT<GameObject>
    {
        public bool autoActive;
        public bool autoParent;
        public Transform poolTransform;

        /// <summary>
        /// Instantiate without a parent places the clone at the scene root; PrewarmOne and Return
        /// do the reparenting.
        /// </summary>
        internal override GameObject CloneBluePrint()
        {
            if (bluePrint == null) return null;
            return Instantiate<GameObject>(bluePrint);
        }

        public override GameObject Get()
        {
            GameObject g = base.Get();

            // Objects are stored inactive when autoActive is set, so they are activated only on
            // the way out.
            if (autoActive) g.SetActive(true);

            return g;
        }

        public override bool Return(GameObject go)
        {
            bool success = base.Return(go);
            if (!success) return false;

            if (autoActive) go.SetActive(false);
            // Passing false for worldPositionStays keeps the prefab's local position, rotation and
            // scale under poolTransform rather than its world pose.
            if (autoParent) go.transform.SetParent(poolTransform, false);

            return true;
        }

        /// <summary>
        /// Accepts a component and pools its GameObject. This is what lets ResizeT hand back a list
        /// of components.
        /// </summary>
        internal override GameObject Convert<T1>(T1 obj)
        {
            if (obj == null)
                return null;
            if (typeof(Component).IsAssignableFrom(typeof(T1)))
            {
                return (obj as Component).gameObject;
            }
            return base.Convert<T1>(obj);
        }

        /// <summary>
        /// Maps a GameObject to its component of type T1 through GetComponent; the result is null
        /// when the prefab lacks that component.
        /// </summary>
        internal override T1 Convert<T1>(GameObject obj)
        {
            if (obj == null)
                return default(T1);
            if (typeof(Component).IsAssignableFrom(typeof(T1)))
            {
                return (T1)(object)obj.GetComponent(typeof(T1));
            }
            return base.Convert<T1>(obj);
        }

        /// <summary>
        /// The new clone is the list's last item. It is always reparented under poolTransform, but
        /// deactivated only when autoActive is set.
        /// </summary>
        internal override bool PrewarmOne()
        {
            if (!base.PrewarmOne()) return false;
            GameObject g = pool[pool.Count - 1];
            if (autoActive) g.SetActive(false);
            g.transform.SetParent(poolTransform, false);
            return true;
        }
    }

    public List<PoolPrefab> prefabs;
    /// <summary>
    /// Pool id to pool, built once by InitListPool; lookups by id in the static methods go through
    /// it.
    /// </summary>
    Dictionary<string, PoolBase> poolMap;

    public static BRAVOLIA_Pool Api { get { return _api; } }
    /// <summary>
    /// True once any instance has run Init.
    /// </summary>
    public static bool isReady { get { return _api != null; } }

    /// <summary>
    /// Returns a GameObject from the named pool. It logs and returns null when the instance is not
    /// initialised, the id is empty or unknown, or the pool is not a prefab pool.
    /// </summary>
    public static GameObject GetPrefab(string poolId)
    {
        if (_api == null)
        {
            Debug.LogWarning("PrefabPool not yet inited!");
            return null;
        }
        if (string.IsNullOrEmpty(poolId))
        {
            Debug.LogWarning("Pool id should not be null or empty!");
            return null;
        }
        PoolBase p;
        if (_api.poolMap.TryGetValue(poolId, out p))
        {
            if (p is PoolPrefab)
                return (p as PoolPrefab).Get();
            else Debug.LogWarning("Pool with id <" + poolId + ">  is not a prefab pool!");
        }
        else Debug.LogWarning("Pool Id not found <" + poolId + ">");
        return null;
    }

    /// <summary>
    /// Typed variant of the lookup above: the object is fetched, then its component of type T is
    /// returned.
    /// </summary>
    public static T GetPrefab<T>(string poolId) where T : Component
    {
        if (_api == null)
        {
            Debug.LogWarning("PrefabPool not yet inited!");
            return null;
        }
        if (string.IsNullOrEmpty(poolId))
        {
            Debug.LogWarning("Pool id should not be null or empty!");
            return null;
        }
        PoolBase p;
        if (_api.poolMap.TryGetValue(poolId, out p))
        {
            if (p is PoolPrefab)
            {
                GameObject go = (p as PoolPrefab).Get();
                // When the component is missing the object goes back to the pool and the caller gets
                // null.
                T comp = go.GetComponent<T>();
                if (comp == null)
                {
                    Debug.LogWarning("Component <" + typeof(T) + "> did not attached to prefab! poolId=" + poolId);
                    (p as PoolPrefab).Return(go);
                }
                return comp;
            }
            else Debug.LogWarning("Pool with id <" + poolId + ">  is not a prefab pool!");
        }
        else Debug.LogWarning("Pool Id not found <" + poolId + ">");
        return null;
    }

    /// <summary>
    /// A destroyed component compares equal to null under Unity's equality, so it is rejected here
    /// before .gameObject is touched.
    /// </summary>
    public static bool Return<T>(T comp, string poolId = null) where T : Component
    {
        if (comp == null)
        {
            Debug.LogWarning("Returned compoennt is destroyed!");
            return false;
        }
        return Return(comp.gameObject, poolId);
    }

    /// <summary>
    /// An explicit poolId takes priority. Otherwise the owner comes from originPool. When neither
    /// yields a prefab pool the object is destroyed rather than kept, and false is returned.
    /// </summary>
    public static bool Return(GameObject go, string poolId = null)
    {
        if (go == null)
        {
            Debug.LogWarning("Returned GO should not be null");
            return false;
        }

        PoolPrefab p = null;

        if (!string.IsNullOrEmpty(poolId))
        {
            p = GetPool<PoolPrefab>(poolId);
        }
        else
        {
            p = GetOriginPool(go) as PoolPrefab;
        }

        if (p != null)
        {
            return p.Return(go);
        }

        GameObject.Destroy(go);
        Debug.LogWarning("Something wrong! returned GO is not taken from Pool - don't know which pool to return so returning object is destroyed");
        return false;
    }

    /// <summary>
    /// Central id lookup used by GetPool&lt;T&gt;, Return and Resize. It logs a warning for each
    /// failure and returns null.
    /// </summary>
    public static PoolBase GetPool(string poolId)
    {
        if (_api == null)
        {
            Debug.LogWarning("PrefabPool not yet inited!");
            return null;
        }
        if (string.IsNullOrEmpty(poolId))
        {
            Debug.LogWarning("PoolId should note be null or empty!");
            return null;
        }
        PoolBase p = null;

        if (!_api.poolMap.TryGetValue(poolId, out p))
        {
            Debug.LogWarning(string.Format("PoolId {0} not found!", poolId));
            return null;
        }

        return p;
    }

    /// <summary>
    /// An unknown id logs twice: once in GetPool, and again here as a type mismatch, because the
    /// null result fails the cast.
    /// </summary>
    public static T GetPool<T>(string poolId) where T : PoolBase
    {
        T p = GetPool(poolId) as T;
        if (p == null)
        {
            Debug.LogWarning(string.Format("PoolId {0} is not of type <{1}>!", poolId, typeof(T)));
            return null;
        }

        return p;
    }

    /// <summary>
    /// Null for an object never taken through Get, or one already returned.
    /// </summary>
    public static PoolBase GetOriginPool(UnityEngine.Object obj)
    {
        if (_api == null)
        {
            Debug.LogWarning("PrefabPool not yet inited!");
            return null;
        }
        PoolBase p = null;
        PoolBase.originPool.TryGetValue(obj, out p);
        return p;
    }

    /// <summary>
    /// Only prefab pools can resize. For an unknown id or another pool type, the list is returned
    /// as passed, after a null list is replaced by an empty one.
    /// </summary>
    public static List<T> Resize<T>(List<T> list, int count, string poolId) where T : Object
    {
        if (list == null)
        {
            list = new List<T>();
        }

        PoolBase pBase = GetPool(poolId);
        if (pBase == null)
        {
            return list;
        }

        if (pBase is PoolPrefab)
        {
            return (pBase as PoolPrefab).ResizeT(list, count);
        }
        else
        {
            Debug.LogWarning("Unsupported resize PoolT <" + pBase + ">");
            return list;
        }
    }
    #endregion

    void Awake()
    {
        if (_api != null && _api != this)
        {
            // Only this component is destroyed, not its GameObject, and the existing instance
            // keeps serving the static API.
            Destroy(this);
            return;
        }
        Init();
    }

    /// <summary>
    /// _api is set before the pools are registered. In edit mode the map is still built, but
    /// persistence and prewarming happen only while playing.
    /// </summary>
    void Init()
    {
        _api = this;

        InitListPool(prefabs);

        if (Application.isPlaying)
        {
            DontDestroyOnLoad(this);

            StartCoroutine(Prewarm());
        }
    }

    /// <summary>
    /// Pools with an empty id are skipped with a warning. Ids must be unique: Dictionary.Add throws
    /// on a repeat, which also stops registration of the pools after it.
    /// </summary>
    void InitListPool<T>(List<T> list) where T : PoolBase
    {
        if (poolMap == null)
            poolMap = new Dictionary<string, PoolBase>();

        if (list == null || list.Count == 0)
            return;

        for (int i = 0; i < list.Count; i++)
        {
            T p = list[i];
            string id = p.Id;
            if (string.IsNullOrEmpty(id))
            {
                Debug.LogWarning("Invalid pool found at <" + i + "> : pool id is null or empty!");
                continue;
            }

            p.Init();
            poolMap.Add(id, p);
        }
    }

    /// <summary>
    /// Clones one object per pool per pass until every prewarm count is zero. With pools at 3 and
    /// 1: pass one clones in both, passes two and three clone in the first only, and pass four
    /// finds nothing and ends. The time check follows each clone, so a frame can run one clone past
    /// the budget.
    /// </summary>
    IEnumerator Prewarm()
    {
        // Budget per frame of about 8.3 ms of real time.
        float dTime = 1f / 120f; 

        float stTime = Time.realtimeSinceStartup;

        bool effective = true;

        while (effective)
        {
            effective = false;
            foreach (var kvp in poolMap)
            {
                PoolBase p = kvp.Value;
                if (p.prewarm <= 0) continue;
                p.PrewarmOne();
                effective = true;

                if (Time.realtimeSinceStartup - stTime > dTime)
                {
                    yield return null;
                    stTime = Time.realtimeSinceStartup;
                }
            }
        }
    }
}
