/*
 * Defines a three-value enumeration and an interface exposing a plugin's identity, read-write
 * status and request flags, a percentage, an endpoint string and two operations.
 */
using System;

namespace SystemStartSequencer
{
    /// <summary>
    /// The values have no explicit numbers, so they are 0, 1 and 2 in declaration order, and
    /// reordering them changes any stored integer.
    /// </summary>
    public enum ConnectionSite
    {
        currentData,
        lockEnabled,
        lastOptions,
    }

    /// <summary>
    /// Plugin Interface
    /// </summary>
    public interface RegistryLoader
    {

        AssemblySite GenerateActivator
        {
            get;
        }
        
        string Id
        {
            get;
        }

        bool Suspended
        {
            get;
            set;
        }

        bool Faulted
        {
            get;
            set;
        }



        void UncheckBookmark();

        bool IncludeInProgress
        {
            get;
            set;
        }

        /// <summary>
        /// Typed by the enumeration above, so it holds one of its three values.
        /// </summary>
        ConnectionSite ProcessBitness
        {
            get;
            set;
        }

        bool Restarted
        {
            get;
            set;
        }

        bool RestartRequested
        {
            get;
            set;
        }

        bool GarbageCollectionRequested
        {
            get;
            set;
        }

        bool GcDumpRequested
        {
            get;
            set;
        }

        /// <summary>
        /// The interface enforces no range on this percentage.
        /// </summary>
        int PercentClosed
        {
            get;
            set;
        }

        string LocalInformationEndpoint
        {
            get;
            set;
        }

        void TestAddin(String currentData);
    }
}
