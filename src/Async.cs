using System;
using System.Collections.Generic;
using UnityEngine;

namespace gc
{
    /// <summary>
    /// Runs actions later, on the frames of a component that it makes on first use.
    /// </summary>
    public class Async : MonoBehaviour
    {
        static Async _api;
        static List<KeyValuePair<Func<bool>, Action>> waiting = new List<KeyValuePair<Func<bool>, Action>>();

        /// <summary>
        /// Runs the action once, after that many seconds.
        /// </summary>
        public static void Call(Action action, float seconds)
        {
            float time = Time.realtimeSinceStartup + seconds;
            Wait(() => Time.realtimeSinceStartup >= time, action);
        }

        /// <summary>
        /// Runs the action on the first frame the condition holds: at once when it holds already.
        /// </summary>
        public static void Wait(Func<bool> condition, Action action)
        {
            if (condition())
            {
                action();
                return;
            }
            if (_api == null)
            {
                var go = new GameObject("gc.Async");
                DontDestroyOnLoad(go);
                _api = go.AddComponent<Async>();
            }
            waiting.Add(new KeyValuePair<Func<bool>, Action>(condition, action));
        }

        void Update()
        {
            foreach (var pair in waiting.ToArray())
            {
                if (!pair.Key()) continue;
                waiting.Remove(pair);
                pair.Value();
            }
        }
    }
}
