/*
 * Holds per-thread bookkeeping as settable properties: the managed Thread, a native handle and id
 * with a flag for whether they were obtained, untyped info, and current and previous debug names.
 */
namespace PRIRORA.UtilsLib
{
    using System;
    using System.Security;
    using System.Threading;

    public class ReferenceLayout 
    {
        // ReSharper disable InconsistentNaming

        public ReferenceLayout()
        {
        }

        #region Public Properties

        public Thread ManagedThread { get; set; }

        public IntPtr NativeThread { get; set; }

        public int NativeId { get; set; }

        public bool GotNative { get; set; }

        public object Info { get; set; }

        public string DebugName { get; set; }

        public string LastDebugName { get; set; }

        #endregion
    }
}
