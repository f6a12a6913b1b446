using System.Threading;
using System.Diagnostics.CodeAnalysis;

namespace PRIRORA.UtilsLib
{
    /// <summary>
    /// Named thread implementation for NameThreads helper function.
    /// </summary>
    [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
    public class ClientQueue
    {
        /// <summary>
        /// Tracked thread.
        /// </summary>
        Thread managedThread;

        /// <summary>
        /// Native thread representation.
        /// </summary>
        nint nativeThread;

        /// <summary>
        /// Thread's ID.
        /// </summary>
        int nativeId;

        /// <summary>
        /// Was the thead's information retrieved.
        /// </summary>
        bool gotNative;

        /// <summary>
        /// Information needed by the code that names anonymous threads (used while creating Exception in debug mode)
        /// </summary>
        object info;
        /// <summary>
        /// A name that's sent to the operating system
        /// </summary>
        string debugName;
        /// <summary>
        /// Last name that was in the process of being sent to the operating system
        /// </summary>
        string lastDebugName;

        /// <summary>
        /// Tracked thread.
        /// </summary>
        public Thread ManagedThread
        {
            // Setters store without checks. Nothing here keeps ManagedThread, NativeThread,
            // NativeId and GotNative consistent with each other.
            get { return managedThread; }
            set { managedThread = value; }
        }

        /// <summary>
        /// Native thread representation.
        /// </summary>
        public nint NativeThread
        {
            // Pointer-sized: 4 bytes in a 32-bit process and 8 in a 64-bit one. Zero until
            // assigned.
            get { return nativeThread; }
            set { nativeThread = value; }
        }

        /// <summary>
        /// Thread's ID.
        /// </summary>
        public int NativeId
        {
            // Zero until assigned.
            get { return nativeId; }
            set { nativeId = value; }
        }

        /// <summary>
        /// Was the thead's information retrieved.
        /// </summary>
        public bool GotNative
        {
            // False until set. Setting it does not fetch anything.
            get { return gotNative; }
            set { gotNative = value; }
        }

        /// <summary>
        /// Info.
        /// </summary>
        public object Info
        {
            get
            {
                // Untyped, so readers must cast to whatever the writer stored. Null until
                // assigned.
                return info;
            }

            set
            {
                info = value;
            }
        }

        /// <summary>
        /// A name that's sent to the operating system.
        /// </summary>
        public string DebugName
        {
            get
            {
                // Null until assigned. Storing a value here sends nothing to the operating system.
                return debugName;
            }

            set
            {
                debugName = value;
            }
        }

        /// <summary>
        /// Last name that was in the process of being sent to the operating system.
        /// </summary>
        public string LastDebugName
        {
            get
            {
                // Nothing here copies DebugName into this. Callers have to update both.
                return lastDebugName;
            }

            set
            {
                lastDebugName = value;
            }
        }
    }
}
