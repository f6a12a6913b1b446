/*
 * Creates one T0 collection per instance at construction, clears it on Reset and leaves Free to
 * subclasses, which lock on that readonly collection.
 */
using System.Collections.Generic;
using PRIRORA.UtilsLib;

namespace PRIRORA.Diagnostics
{
    abstract class DriveFactory<T0,handlerMap> : BookmarkInfo where T0 : ICollection<handlerMap>, new()
    {
        protected readonly T0 colorEnabled;

        protected DriveFactory()
        {
            colorEnabled = new T0();
        }
        public void Reset()
        {
            colorEnabled.Clear();
        }

        public abstract void Free();
    }
}
