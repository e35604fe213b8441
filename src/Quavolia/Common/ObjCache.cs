/*
 * Bounded, lock-guarded pool of reusable objects kept on a stack. GetObject pops one or returns
 * null when the pool is empty, leaving allocation to the caller, while AddObject pushes only while
 * fewer than maxCacheSize are held.
 */
using System;
using System.Collections.Generic;

namespace Quavolia.Common
{
    public class ObjCache<T> where T : class
    {
        private readonly Stack<T> objArray;
        private readonly int maxCacheSize;
        private readonly object objLocker = new object();

        public ObjCache(int MaxCacheSize)
        {
            if (MaxCacheSize < 1)
            {
                throw new ArgumentOutOfRangeException("MaxCacheSize");
            }

            maxCacheSize = MaxCacheSize;
            objArray = new Stack<T>(MaxCacheSize);
        }

        public T GetObject()
        {
            lock (objLocker)
            {
                if (objArray.Count > 0)
                {
                    return objArray.Pop();
                }
            }

            return null;
        }

        public void AddObject(T cacheObj)
        {
            lock (objLocker)
            {
                // Objects that arrive when the pool is full are not kept and are left to the
                // garbage collector.
                if (objArray.Count < maxCacheSize)
                {
                    objArray.Push(cacheObj);
                }
            }
        }
    }
}
