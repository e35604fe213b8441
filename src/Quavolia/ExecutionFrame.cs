/*
 * Pairs one coroutine with the CooperativeThread that runs it, and offers virtual hooks for
 * subclasses to override. Plain ExecutionFrame instances are recycled through a static singly
 * linked free list. AddToAllocationCache pushes a frame onto it and clears its thread and
 * coroutine, and CreateChildFrame pops a frame from it or makes a new one when it is empty.
 * Subclass instances are not pushed; AddToAllocationCache leaves them unchanged.
 */
using System;
using System.Collections;

namespace Quavolia
{
    public class ExecutionFrame
    {
        private static ExecutionFrame _cachedExecutionFrames;

        private ExecutionFrame nextCachedFrame;
        private bool inCachedList;

        private CooperativeThread thread;

        public ExecutionFrame()
        {
        }

        public CooperativeThread Thread
        {
            get { return this.thread; }
            set
            {
                // The thread can be set only once. Setting the same thread again is allowed, but a
                // different one throws until AddToAllocationCache clears it.
                if (this.thread != null && this.thread != value)
                {
                    throw new ArgumentException("Already set");
                }
                this.thread = value;
            }
        }

        public IEnumerator Coroutine { get; private set; }

        public ExecutionFrame Start(IEnumerator Coroutine)
        {
            if (Coroutine == null)
            {
                throw new ArgumentNullException();
            }
            // A frame accepts one coroutine. A recycled frame can be started again because pooling
            // resets Coroutine to null.
            if (this.Coroutine != null)
            {
                throw new InvalidOperationException("Coroutine already set");
            }
            this.Coroutine = Coroutine;
            return this;
        }

        public virtual bool ShouldTerminate() { return false; }
        public virtual void OnComplete() { }
        public virtual void OnDestroy() { }
        public virtual bool OnEvent(CooperativeThread.EventType Kind, Object Context) { return false; }

        public virtual ExecutionFrame CreateChildFrame()
        {
            // Pops the head of the free list. The flag and link are reset so the frame can be
            // pushed again later.
            ExecutionFrame ret = ExecutionFrame._cachedExecutionFrames ?? new ExecutionFrame();
            if (ExecutionFrame._cachedExecutionFrames != null)
            {
                ExecutionFrame._cachedExecutionFrames = ret.nextCachedFrame;
                ret.nextCachedFrame = null;
                ret.inCachedList = false;
            }
            return ret;
        }

        public virtual void AddToAllocationCache()
        {
            // An exact type check, so subclass instances are never pooled and never handed out by
            // CreateChildFrame.
            if (this.GetType() == typeof (ExecutionFrame))
            {
                // Pushing the same frame twice would link it to itself and create a cycle in the
                // free list.
                if (this.inCachedList)
                {
                    throw new InvalidOperationException("Already in the cached list!");
                }

                this.nextCachedFrame = ExecutionFrame._cachedExecutionFrames;
                ExecutionFrame._cachedExecutionFrames = this;
                this.inCachedList = true;

                this.thread = null;
                this.Coroutine = null;
            }
        }

        public override string ToString()
        {
            return string.Format("{0}: {1}", this.GetType().Name, this.Coroutine);
        }
    }
}
