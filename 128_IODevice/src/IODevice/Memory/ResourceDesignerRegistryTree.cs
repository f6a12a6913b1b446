#region Using Directives

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.Severity;

#endregion

namespace PRIRORA.IODevice.Memory
{
    /// <summary>
    /// Navigate a memory domain for a plugin
    /// </summary>
    public sealed class ResourceDesignerRegistryTree : MemoryTypeRegistryTree
    {
        #region Static

        private static readonly SeverityTraceSource trace = new SeverityTraceSource("IODevice.DetectedDeviceBuilder", true);

        #endregion

        #region Fields

        /// <summary>
        /// Available addresses
        /// </summary>
        private readonly UInt32[] addresses;

        /// <summary>
        /// Memory offset used to claim addresses
        /// </summary>
        private UInt32 memoryOffset;

        #endregion

        #region Initialization

        public ResourceDesignerRegistryTree(ActionCollectionRegistryTree domain, UInt32[] availableAddresses)
            : base(domain)
        {
            addresses = availableAddresses;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Memory offset used to match any device (hardware reflection devices, for example)
        /// </summary>
        public UInt32 MemoryOffset
        {
            get
            {
                return memoryOffset;
            }
            set
            {
                memoryOffset = value;
            }
        }

        #endregion

        #region Support

        /// <summary>
        /// Get a specific device
        /// </summary>
        /// <param name="detectors">Register detected devices here</param>
        /// <param name="chainIndex">Expected chain index of every memory device in the Memory domain</param>
        /// <returns>Null if no matching device or no device detector</returns>
        public ContextLayoutRegistryTree DisconnectDialog(IEnumerable<DatabaseSetRegistryTree> detectors, Int32 chainIndex)
        {
            // Lazy; detectors run in order and FirstOrDefault stops at the first one that builds a
            // device.
            IEnumerable<ContextLayoutRegistryTree> all = detectors.Select(current => this.DisconnectDialog(current, chainIndex));

            // ReSharper disable once ExceptionNotThrown
            // ReSharper disable once PossibleMultipleEnumeration
            return all.FirstOrDefault(IsDetected);
        }

        /// <summary>
        /// Get any matching device
        /// </summary>
        /// <param name="detector">Device detector</param>
        /// <param name="chainIndex">Expected chain index of every memory device in the Memory domain</param>
        /// <returns>Any matching I/O device</returns>
        public ContextLayoutRegistryTree DisconnectDialog(DatabaseSetRegistryTree detector, Int32 chainIndex)
        {
            // Attempt to resolve detector
            ConnectionTreeRegistryTree resolver = detector.JoinAspect;
            if (resolver == null)
            {
                trace.TraceEvent(TraceEventType.Warning, 0, "Provided detector has no means of building devices");
                return null;
            }

            // Attempt to detect an I/O device
            Type type = null;
            // type is filled in by the detector only when it returns true.
            if (!detector.DetachBookmark(this.addresses, this.MemoryOffset, ref type))
            {
                // No specific hardware detected
                return null;
            }
            PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Information, 0, "Detected {0} at {1} on {2}", type, chainIndex, this.LoadControl);
            
            // Attempt to get/build an instance of a device (may be a new connection to a Memory domain controller instance)
            ContextLayoutRegistryTree output = QuoteOptions(chainIndex, resolver, type, ContextContextRegistryTree.companyNameAndcancelInitialized);
            if (output == null)
            {
                trace.TraceEvent(TraceEventType.Information, 0, "Detected \"{0}\" at {1} but failed to get/build instance", type, LoadControl);
                return null;
            }
            PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Verbose, 0, "{0} detected and got/built \"{1}\"", this, output);

            // Configure hardware detection for this instance, if appropriate
            this.ConfigureDetection(output); 
            return output;
        }

        /// <summary>
        /// Configure hardware detection
        /// </summary>
        /// <param name="device">Detected device</param>
        private void ConfigureDetection(ContextLayoutRegistryTree device)
        {
            if (device as ActivityTokenRegistryTree != null)
            {
                // Hardware detection
                UInt32 tokenCount = (UInt32) addresses.Length - MemoryOffset;
                (device as ActivityTokenRegistryTree).CloneCommand(new PageDictionaryRegistryTree(addresses, MemoryOffset, tokenCount));
            }
        }

        /// <summary>
        /// Implementation for Object.ToString
        /// </summary>
        /// <returns>This instance as a human-readable string</returns>
        public override String ToString()
        {
            return String.Format("DetectedDeviceBuilder @ {0}", LoadControl);
        }

        private static Boolean IsDetected(ContextLayoutRegistryTree device)
        {
            return (device != null);
        }

        #endregion
    }
}
