/*
 * Mutable record of one thread: managed Thread, native handle and id, a flag for obtaining them,
 * extra info and debug names.
 */
using System;
using System.Threading;

namespace PRIRORA.UtilsLib
{
    public class OptionsAttribute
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
