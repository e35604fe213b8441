using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Quavolia
{
    /// <summary>
    /// Runs a stack of ExecutionFrames as one coroutine on its owner. The top frame's coroutine is
    /// stepped; a yielded IEnumerator becomes a child frame on top of it, and any other yielded value
    /// (null, WaitForSeconds, WaitForEndOfFrame, a Coroutine, ...) is handed to the engine to wait on.
    /// A frame whose ShouldTerminate returns true is ended with everything above it. Frames that ran to
    /// the end get OnComplete, frames ended early get OnDestroy; both go back through
    /// AddToAllocationCache. TopFrame is null once the thread is done.
    /// </summary>
    public class CooperativeThread
    {
        /// <summary>
        /// What the thread tells the frames below a frame that ended. Offered to each frame from the
        /// nearest down; a frame's OnEvent returns true when it handled the event, which stops it there.
        /// </summary>
        public enum EventType
        {
            // The frame above ran its coroutine to the end; the context is that coroutine.
            ChildComplete,
            // The frame above was ended early by ShouldTerminate; the context is that coroutine.
            ChildTerminated,
        }

        private readonly MonoBehaviour owner;
        private readonly List<ExecutionFrame> frames = new List<ExecutionFrame>();
        private Coroutine driver;
        private bool destroyed;

        public CooperativeThread(MonoBehaviour owner)
        {
            if (owner == null)
            {
                throw new ArgumentNullException("owner");
            }
            this.owner = owner;
        }

        /// <summary>
        /// The frame running now, or null once the thread has finished or was destroyed.
        /// </summary>
        public ExecutionFrame TopFrame
        {
            get { return this.frames.Count > 0 ? this.frames[this.frames.Count - 1] : null; }
        }

        /// <summary>
        /// Binds Frame to this thread and starts running it on the owner; it runs up to its first
        /// wait before this returns. A thread runs only one starting frame.
        /// </summary>
        public void SetStartingFrame(ExecutionFrame Frame)
        {
            if (Frame == null)
            {
                throw new ArgumentNullException("Frame");
            }
            if (this.destroyed || this.driver != null || this.frames.Count > 0)
            {
                throw new InvalidOperationException("Thread already started");
            }
            this.Push(Frame);
            this.driver = this.owner.StartCoroutine(this.Run());
            if (this.driver == null)
            {
                // The engine refused to start it (the owner is inactive), so nothing will run.
                this.EndFramesFrom(0);
            }
        }

        /// <summary>
        /// Stops the thread: the driver coroutine is stopped and every frame left gets OnDestroy,
        /// from the top down.
        /// </summary>
        public void Destroy()
        {
            if (this.destroyed)
            {
                return;
            }
            this.destroyed = true;
            if (this.driver != null && this.owner != null)
            {
                this.owner.StopCoroutine(this.driver);
            }
            this.EndFramesFrom(0);
        }

        private void Push(ExecutionFrame Frame)
        {
            Frame.Thread = this;
            this.frames.Add(Frame);
        }

        private IEnumerator Run()
        {
            try
            {
                while (!this.destroyed && this.frames.Count > 0)
                {
                    int terminateFrom = this.FindTerminatingFrame();
                    if (terminateFrom >= 0)
                    {
                        IEnumerator ended = this.frames[terminateFrom].Coroutine;
                        this.EndFramesFrom(terminateFrom);
                        this.SendEvent(EventType.ChildTerminated, ended);
                        continue;
                    }

                    ExecutionFrame top = this.TopFrame;
                    IEnumerator coroutine = top.Coroutine;
                    bool moved;
                    if (!this.TryMoveNext(coroutine, out moved) || this.destroyed)
                    {
                        // It threw, or the step destroyed this thread; the frames are already gone.
                        yield break;
                    }

                    if (!moved)
                    {
                        this.frames.RemoveAt(this.frames.Count - 1);
                        top.OnComplete();
                        top.AddToAllocationCache();
                        this.SendEvent(EventType.ChildComplete, coroutine);
                        continue;
                    }

                    object yielded = coroutine.Current;
                    IEnumerator nested = yielded as IEnumerator;
                    if (nested != null)
                    {
                        this.Push(top.CreateChildFrame().Start(nested));
                        continue;
                    }
                    yield return yielded;
                }
            }
            finally
            {
                // Reached also when the engine stops the driver (e.g. the owner was deactivated or
                // destroyed): the frames left are ended so TopFrame reports the thread as done.
                if (!this.destroyed)
                {
                    this.destroyed = true;
                    this.EndFramesFrom(0);
                }
            }
        }

        // Moves the coroutine on; false when it threw, in which case the whole thread is ended as
        // an engine coroutine would be.
        private bool TryMoveNext(IEnumerator Coroutine, out bool Moved)
        {
            try
            {
                Moved = Coroutine.MoveNext();
                return true;
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                Moved = false;
                if (!this.destroyed)
                {
                    this.destroyed = true;
                    this.EndFramesFrom(0);
                }
                return false;
            }
        }

        // The lowest frame that asks to terminate, or -1.
        private int FindTerminatingFrame()
        {
            for (int i = 0; i < this.frames.Count; i++)
            {
                if (this.frames[i].ShouldTerminate())
                {
                    return i;
                }
            }
            return -1;
        }

        // Ends the frames from Index up to the top, top first, with OnDestroy.
        private void EndFramesFrom(int Index)
        {
            while (this.frames.Count > Index)
            {
                ExecutionFrame frame = this.frames[this.frames.Count - 1];
                this.frames.RemoveAt(this.frames.Count - 1);
                frame.OnDestroy();
                frame.AddToAllocationCache();
            }
        }

        private void SendEvent(EventType Kind, object Context)
        {
            for (int i = this.frames.Count - 1; i >= 0; i--)
            {
                if (this.frames[i].OnEvent(Kind, Context))
                {
                    return;
                }
            }
        }
    }
}
