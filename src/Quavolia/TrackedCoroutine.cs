using System;
using System.Collections;
using UnityEngine;

namespace Quavolia {

    /// <summary>
    /// Use this class's Start method to start a coroutine that you can stop later.
    /// </summary>
    public class TrackedCoroutine {
        readonly MonoBehaviour owner;
        CooperativeThread thread;

        public TrackedCoroutine(MonoBehaviour owner) {
            if (owner == null) {
                throw new ArgumentNullException("owner");
            }
            this.owner = owner;
        }

        /// <summary>
        /// Start a new coroutine.
        /// </summary>
        public void Start(IEnumerator Routine) {
            // A thread whose TopFrame is null has finished, so a new routine may replace it.
            if (thread != null && thread.TopFrame != null) {
                throw new InvalidOperationException("Already running!");
            }
            // Each start uses a new thread bound to the owner, so stopping affects only this
            // wrapper's routine.
            thread = new CooperativeThread(owner);
            thread.SetStartingFrame(new ExecutionFrame().Start(Routine));
        }

        /// <summary>
        /// Stops the running coroutine. Will do nothing if not currently running.
        /// </summary>
        public void Stop() {
            // Finished threads are kept but not destroyed; IsRunning still reports false for them.
            if (thread != null && thread.TopFrame != null) {
                thread.Destroy();
                thread = null;
            }
        }

        /// <summary>
        /// Gets a boolean indicating whether this coroutine is running.
        /// </summary>
        public bool IsRunning {
            get {
                return (thread != null && thread.TopFrame != null);
            }
        }
    }
}
