using System;
using System.Collections.Generic;
using UnityEngine;

namespace Brilenor.UnityKit
{
    /// <summary>
    /// Runs work queued from any thread on the main thread, in its next Update, in the order queued.
    /// </summary>
    public class BrilenorForUnity : MonoBehaviour
    {
        static BrilenorForUnity current;
        static readonly List<Action> queued = new List<Action>();

        /// <summary>
        /// The one persistent object, made on first use; use it first from the main thread.
        /// </summary>
        public static BrilenorForUnity Current
        {
            get
            {
                if (current == null)
                {
                    var go = new GameObject("BrilenorForUnity");
                    current = go.AddComponent<BrilenorForUnity>();
                    DontDestroyOnLoad(go);
                }
                return current;
            }
        }

        public static void QueueOnMainThread(Action action)
        {
            lock (queued)
            {
                queued.Add(action);
            }
        }

        void Update()
        {
            Action[] actions;
            lock (queued)
            {
                actions = queued.ToArray();
                queued.Clear();
            }
            foreach (var action in actions)
            {
                action();
            }
        }
    }
}
