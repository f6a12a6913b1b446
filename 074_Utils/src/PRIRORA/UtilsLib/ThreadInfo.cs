/*
 * Mutable record holding a managed Thread with a pointer-sized value, an integer id, a flag, an
 * arbitrary object and two names; it has no logic.
 */
namespace PRIRORA.UtilsLib
{
    using System;
    using System.Threading;

    public class ThreadInfo
    {
        public Thread ManagedThread { get; set; }

        public IntPtr NativeThread { get; set; }

        public int NativeId { get; set; }

        public bool GotNative { get; set; }

        public object Info { get; set; }

        public string DebugName { get; set; }

        public string LastDebugName { get; set; }
    }
}
