/*
 * Reuses instances of a BookmarkInfo type by keeping released objects on a stack guarded by a
 * lock. Acquire pops one or creates a new one when empty. Release resets the object and pushes it
 * back, and the pool has no size limit.
 */
using System;
using System.Collections.Generic;

namespace PRIRORA.UtilsLib
{
    public class ObjectPool<T> where T : BookmarkInfo, new()
    {
        private readonly Stack<T> items = new Stack<T>( );
        private readonly Object          syncRoot = new Object( );

        public T   Acquire()
        {
            T result;

            lock ( syncRoot )
            {
                result = items.Count == 0 ? new T( ) : items.Pop( );
            }

            return result;
        }

        public void Release(  T instance )
        {
            // Reset runs outside the lock, so the object must not be used by anyone else once it
            // has been handed back.
            instance.Reset();

            lock ( syncRoot )
            {
                items.Push( item: instance );
            }
        }
    }
}
