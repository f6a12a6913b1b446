#region Using Directives

using System;
using PRIRORA.Severity;

#endregion

namespace PRIRORA.IODevice.Memory
{
    /// <summary>
    /// Base class for logical devices in the memory domain
    /// </summary>
    public abstract class BuilderContextRegistryTree : DriveOptionsRegistryTree, BuilderManagerRegistryTree
    {
        #region Type declarations

        /// <summary>
        /// I/O device reference interface
        /// </summary>
        public interface LineHelperRegistryTree
        {
            /// <summary>
            /// Logging
            /// </summary>
            SeverityTraceSource Trace { get; }

            /// <summary>
            /// Flag if the memory type device is readable through RAM
            /// by a memory map
            /// </summary>
            bool CanWriteToMemory { get; }

            /// <summary>
            /// I/O device as memory map RAM reader
            /// </summary>
            ViewEditorRegistryTree MemoryReader { get; }

            /// <summary>
            /// I/O device as RAM writer
            /// </summary>
            LineListRegistryTree MemoryWriter { get; }
        }

        #endregion

        #region Fields

        /// <summary>
        /// Device NODE_ENABLE register value
        /// </summary>
        private readonly UInt32 nodeEnabled;

        /// <summary>
        /// Wrapped I/O device reference
        /// </summary>
        private LineHelperRegistryTree context = null;

        #endregion

        #region Abstract

        /// <summary>
        /// Self-test implementation
        /// </summary>
        public abstract ushort TestOptions { get; }

        /// <summary>
        /// Clone implementation
        /// </summary>
        /// <param name="configuration">Configuration data</param>
        /// <param name="enableOverride">Overriding enable register value</param>
        /// <returns>Flag if configuration change is required
        /// <para>Return a non-zero value to correct a configuration issue. Call again
        /// with the return value masked to correcting any hardware deficiency that
        /// could not be corrected with hardware detection</para></returns>
        public abstract ushort CloneCommand(PageDictionaryRegistryTree configuration, UInt32 enableOverride);

        #endregion

        #region Initialization

        /// <summary>
        /// Context may be null (the placeholder subclass passes null); every derived property below
        /// then falls back to null or false.
        /// </summary>
        protected BuilderContextRegistryTree(LineHelperRegistryTree device, uint enableRegister)
        {
            Context = device;
            nodeEnabled = enableRegister;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Interface to physical I/O device hardware
        /// </summary>
        public LineHelperRegistryTree Context
        {
            get
            {
                // Null after Dispose(true) and for devices built without hardware; callers must
                // check.
                return (context);
            }
            private set
            {
                context = value;
            }
        }

        /// <summary>
        /// Logging
        /// </summary>
        public SeverityTraceSource Trace
        {
            get
            {
                // Read once into a local so a concurrent Dispose clearing the field cannot cause a
                // null dereference between the check and the call.
                LineHelperRegistryTree device = Context;
                return (device == null) ? null : device.Trace;
            }
        }

        /// <summary>
        /// I/O device as memory map RAM reader
        /// </summary>
        public ViewEditorRegistryTree SaveDockingPaneAndTestStream
        {
            get
            {
                LineHelperRegistryTree device = Context;
                return (device == null) ? null : device.MemoryReader;
            }
        }

        /// <summary>
        /// I/O device as RAM writer
        /// </summary>
        public LineListRegistryTree DisableProjectAndTestStream
        {
            get
            {
                LineHelperRegistryTree device = Context;
                return (device == null) ? null : device.MemoryWriter;
            }
        }

        /// <summary>
        /// Flag if the memory type device is readable through RAM
        /// by a memory map
        /// </summary>
        public bool ListAssembly
        {
            get
            {
                LineHelperRegistryTree device = Context;
                // A device with no context is treated as not writable, so correction paths return
                // early.
                return (device != null) && device.CanWriteToMemory;
            }
        }

        /// <summary>
        /// Level of initialization the logical device is at, to allow it to
        /// correct configuration issues
        /// </summary>
        public UInt32 TestContext
        {
            get
            {
                // Fixed at construction; the register value passed to the reader and writer for
                // this device.
                return nodeEnabled;
            }
        }

        #endregion

        /// <summary>
        /// Returns true on the first differing element; only the common prefix is compared, so
        /// arrays of different length that agree on it count as equal.
        /// </summary>
        public static Boolean SelectPathAndTestStream(UInt16[] first, UInt16[] second)
        {
            for (Int32 i = 0; i < first.Length && i < second.Length; ++i)
            {
                if (first[i] != second[i])
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// High performance dispose pattern
        /// </summary>
        /// <param name="disposing">Dispose of managed resources</param>
        protected override void Dispose(Boolean disposing)
        {
            try
            {
                if (disposing)
                {
                    // Dropping the context makes every derived accessor return null or false from
                    // now on.
                    Context = null;
                }
            }
            finally
            {
                // Runs in finally so the base class still releases its resources if clearing the
                // context throws.
                base.Dispose(disposing);
            }
        }
    }
}
