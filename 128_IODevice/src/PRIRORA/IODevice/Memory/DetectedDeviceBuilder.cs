using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.IODevice.Memory
{
    /// <summary>
    /// When a device is detected (<see cref="IDetectsDevices"/>), this builder class will
    /// create the corresponding class
    /// </summary>
    public sealed class DetectedDeviceBuilder : DeviceBuilder
    {
        /// <summary>
        /// Provides trace output source for logging device creation
        /// </summary>
        private static readonly SeverityTraceSource Trace = new SeverityTraceSource("IODevice.DetectedDeviceBuilder");

        /// <summary>
        /// Provides trace output source for logging device detection
        /// </summary>
        private static readonly SeverityTraceSource InfoTrace =
            new SeverityTraceSource("IODevice.DetectedDeviceBuilder(Info)",
                ProcessUtil.IsInDevelopmentMode ? SourceLevels.Information : SourceLevels.Verbose);

        /// <summary>
        /// The local memory
        /// </summary>
        private readonly uint[] _localMemory;

        /// <summary>
        /// The memory offset
        /// </summary>
        private uint _memoryOffset;

        /// <summary>
        /// Gets or sets the memory offset.
        /// </summary>
        /// <value>
        /// The memory offset.
        /// </value>
        public uint MemoryOffset
        {
            get
            {
                return _memoryOffset;
            }
            set
            {
                _memoryOffset = value;
            }
        }

        /// <summary>
        /// Keeps a reference to the caller's array, not a copy, so later changes to it are seen by
        /// detection.
        /// </summary>
        public DetectedDeviceBuilder(IHostsDevices devicesHost, uint[] memory) : base(devicesHost)
        {
            _localMemory = memory;
        }

        public DeviceDriverBase DetectAndBuildDevice(IEnumerable<IDetectsDevices> detectors, int daisyChainIndex)
        {
            // Detectors run lazily in order and stop at the first one that builds a device; later
            // detectors are never asked.
            return detectors.Select(c => DetectAndBuildDevice(c, daisyChainIndex)).FirstOrDefault(c => c != null);
        }

        public DeviceDriverBase DetectAndBuildDevice(IDetectsDevices detector, int daisyChainIndex)
        {
            var factory = detector.DeviceFactory;
            // A detector with no factory is skipped (null) rather than treated as an error, so the
            // next detector still gets a turn.
            if (factory == null)
            {
                Trace.TraceEvent(TraceEventType.Warning, 0, "Provided detector has no means of building devices");
                return null;
            }

            Type detectedType = null;
            // Detection reads the shared memory starting at MemoryOffset and reports the device
            // type through the ref argument.
            if (!detector.TryDetectDevice(_localMemory, MemoryOffset, ref detectedType))
            {
                return null;
            }
            InfoTrace.TraceEvent(TraceEventType.Information, 0, "Detected {0} at {1} on {2}", detectedType, daisyChainIndex, DevicesHost);
            // May return an existing instance for this chain index rather than a new one.
            var device = GetOrBuildDevice(daisyChainIndex, factory, detectedType, DeviceOrigin.Detected);
            if (device == null)
            {
                Trace.TraceEvent(TraceEventType.Information, 0, "Detected \"{0}\" at {1} but failed to get/build instance", detectedType, DevicesHost);
                return null;
            }

            InfoTrace.TraceEvent(TraceEventType.Verbose, 0, "{0} detected and got/built \"{1}\"", this, device);
            PushMemoryToDevice(device);
            return device;
        }

        /// <summary>
        /// Only devices that handle asynchronous memory changes get the initial memory; other
        /// devices are returned untouched.
        /// </summary>
        private void PushMemoryToDevice(DeviceDriverBase device)
        {
            var asyncDevice = device as IHandlesAsyncMemoryChanges;
            if (asyncDevice == null)
            {
                return;
            }

            // Unsigned arithmetic: MemoryOffset must not exceed the array length. Example: 1024
            // words with offset 100 gives 924.
            var remainingLength = (uint)_localMemory.Length - MemoryOffset;

            // The window starts at MemoryOffset of the array, and its length is the count remaining
            // after MemoryOffset.
            asyncDevice.HandleMemoryChanged(new MemoryWindow(_localMemory, MemoryOffset, remainingLength));

        }

        public override string ToString()
        {
            return string.Format("DetectedDeviceBuilder @ {0}", DevicesHost);
        }
    }
}
