using System.Diagnostics;
using PRIRORA.Blacklight;
using PRIRORA.BulkIO;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using System.ComponentModel.Composition;

namespace Blacklight
{
    /// <summary>
    /// Handles a port with no device attached.
    /// </summary>
    [Export(typeof(IHandlesBlacklightDeviceType))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    sealed class NoneDeviceTypeHandler : IHandlesBlacklightDeviceType
    {
        /// <summary>
        /// The device type handled by this instance.
        /// </summary>
        public BlacklightDeviceType HandledDeviceType
        {
            get
            {
                return BlacklightDeviceType.None;
            }
        }

        /// <summary>
        /// The label of the MADI port on the blacklight(s).
        /// </summary>
        public string MadiPortLabel
        {
            get
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Handle configuration of a blacklight port.
        /// </summary>
        /// <param name="blacklightPortDriver">The blacklight port.</param>
        public void HandleConfigurationOnPort(PrimaryBlacklightPortDriver blacklightPortDriver)
        {
        }
        
        /// <summary>
        /// Handle the detection a device like this in a blacklight port.
        /// </summary>
        /// <param name="blacklightPortDriver">The blacklight port.</param>
        public void HandleDetectionOnPort(PrimaryBlacklightPortDriver blacklightPortDriver)
        {
            // In this handler, configuring a port does nothing. Ports are only switched off here,
            // when the absence of a device is detected.
            blacklightPortDriver.Trace.TraceEvent(TraceEventType.Information, 0, "Configuring \"{0}\" as no device", this);
            var blacklight = blacklightPortDriver.MadiOnBlacklight;
            // Fitted states are refreshed before the port lists are walked, so the loops below act
            // on the current hardware.
            blacklight.RefreshAllMadiPortIsFittedStates();
            foreach (var mp in blacklight.SecondaryMadiPorts)
            {
                mp.IsActive = false;
                blacklightPortDriver.Trace.TraceEvent(TraceEventType.Verbose, 0, "{0} secondary redundancy is now {1}", mp, mp.Redundancy);
            }
            foreach(var mp in blacklight.PrimaryMadiPortDrivers)
            {
                // Redundancy is forced off with both flags false before the port is deactivated.
                // This stops a deactivated port from keeping a redundancy pairing.
                mp.ConfigureRedundancy(RedundancyScheme.None, false, false);
                mp.IsActive = false;
                blacklightPortDriver.Trace.TraceEvent(TraceEventType.Verbose, 0, "{0} primary redundancy is now {1}", mp, mp.Redundancy);
            }
        }
    }

    /// <summary>
    /// Handles the configuration of a small single-SDI device.
    /// </summary>
    [Export(typeof(IHandlesBlacklightDeviceType))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    sealed class SingleDeviceTypeHandler : IHandlesBlacklightDeviceType
    {
        /// <summary>
        /// The device type handled by this instance.
        /// </summary>
        public BlacklightDeviceType HandledDeviceType
        {
            get
            {
                return BlacklightDeviceType.Single;
            }
        }

        /// <summary>
        /// The label of the MADI port on the blacklight(s).
        /// </summary>
        public string MadiPortLabel
        {
            get
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Handle configuration of a blacklight port.
        /// </summary>
        /// <param name="blacklightPortDriver">The blacklight port.</param>
        public void HandleConfigurationOnPort(PrimaryBlacklightPortDriver blacklightPortDriver)
        {
            blacklightPortDriver.Trace.TraceEvent(TraceEventType.Information, 0, "Configuring \"{0}\" as single device", this);
            ApplyBlacklightConfiguration(blacklightPortDriver);
        }

        /// <summary>
        /// Handle the detection a device like this in a blacklight port.
        /// </summary>
        /// <param name="blacklightPortDriver">The blacklight port.</param>
        public void HandleDetectionOnPort(PrimaryBlacklightPortDriver blacklightPortDriver)
        {
            blacklightPortDriver.Trace.TraceEvent(TraceEventType.Information, 0, "Detected \"{0}\" as single device", this);
            ApplyBlacklightConfiguration(blacklightPortDriver);
        }

        /// <summary>
        /// Both explicit configuration and detection go through this method, so the resulting port
        /// state is the same whichever path runs.
        /// </summary>
        private void ApplyBlacklightConfiguration(PrimaryBlacklightPortDriver blacklightPortDriver)
        {
            var blacklight = blacklightPortDriver.MadiOnBlacklight;
            blacklight.RefreshAllMadiPortIsFittedStates();
            foreach (var mp in blacklight.SecondaryMadiPorts)
            {
                // A single device uses only the primary ports. Secondaries are deactivated, and
                // their redundancy is left unchanged and only logged.
                mp.IsActive = false;
                blacklightPortDriver.Trace.TraceEvent(TraceEventType.Verbose, 0, "{0} secondary redundancy is now {1}", mp, mp.Redundancy);
            }
            foreach (var mp in blacklight.PrimaryMadiPortDrivers)
            {
                // Redundancy is turned off with the optional arguments at their defaults, unlike
                // the None handler, which passes both flags explicitly as false.
                mp.ConfigureRedundancy(RedundancyScheme.None);
                mp.IsActive = true;
                blacklightPortDriver.Trace.TraceEvent(TraceEventType.Verbose, 0, "{0} primary redundancy is now {1}", mp, mp.Redundancy);
            }
            // IO is made unavailable only after every port has been reconfigured.
            blacklight.MakeIoUnavailable();
        }
    }

    [Export(typeof(IHandlesBlacklightDeviceType))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    sealed class TwinDeviceTypeHandler : IHandlesBlacklightDeviceType
    {
        /// <summary>
        /// The device type handled by this instance.
        /// </summary>
        public BlacklightDeviceType HandledDeviceType
        {
            get
            {
                return BlacklightDeviceType.Twin;
            }
        }

        /// <summary>
        /// The label of the MADI port on the blacklight(s).
        /// </summary>
        public string MadiPortLabel
        {
            get
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Handle configuration of a blacklight port.
        /// </summary>
        /// <param name="blacklightPortDriver">The blacklight port.</param>
        public void HandleConfigurationOnPort(PrimaryBlacklightPortDriver blacklightPortDriver)
        {
            blacklightPortDriver.Trace.TraceEvent(TraceEventType.Information, 0, "Configuring \"{0}\" as twin device", this);
            ApplyBlacklightConfiguration(blacklightPortDriver);
        }

        /// <summary>
        /// Handle the detection a device like this in a blacklight port.
        /// </summary>
        /// <param name="blacklightPortDriver">The blacklight port.</param>
        public void HandleDetectionOnPort(PrimaryBlacklightPortDriver blacklightPortDriver)
        {
            blacklightPortDriver.Trace.TraceEvent(TraceEventType.Information, 0, "Detected \"{0}\" as twin device", this);
            ApplyBlacklightConfiguration(blacklightPortDriver);
        }

        /// <summary>
        /// Unlike the Single handler, this walks every MADI port, primary and secondary alike, and
        /// treats them all the same way.
        /// </summary>
        private void ApplyBlacklightConfiguration(PrimaryBlacklightPortDriver blacklightPortDriver)
        {
            var blacklight = blacklightPortDriver.MadiOnBlacklight;
            blacklight.RefreshAllMadiPortIsFittedStates();
            foreach (var mp in blacklight.MadiPorts)
            {
                // A twin device pairs ports under odd/even adjacent redundancy with both flags set, and every
                // port is left active.
                mp.ConfigureRedundancy(RedundancyScheme.OddEvenAdjacent, true, true);
                mp.IsActive = true;
                blacklightPortDriver.Trace.TraceEvent(TraceEventType.Verbose, 0, "{0} redundancy is now {1}", mp, mp.Redundancy);
            }
            blacklight.MakeIoUnavailable();
        }
    }
}
