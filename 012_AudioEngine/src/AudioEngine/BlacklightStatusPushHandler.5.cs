using System;
using System.Collections.Generic;
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioEngineLib.Connection;
using PRIRORA.Severity;
using PRIRORA.Blacklight;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.NetworkTypes.Redundancy;
using PRIRORA.NetworkTypes;

namespace AudioEngine
{
    /// <summary>
    /// Keeps the last report for each (core rank, port) pair and announces the resolved device
    /// type. It also re-announces when the out-of-band status source signals a change on a port
    /// already seen.
    /// </summary>
    internal abstract class BlacklightStatusPushHandler : IAnnouncesBlacklightHardwareStatusChanges
    {
        /// <summary>
        /// Computed once, when the type is first used, from the assigner regularity table.
        /// </summary>
        public static readonly int BlacklightPortCount = AssignerRegularityHelper.NumRegulars(AssignerRegularity.BlacklightPort);

        private static readonly System.Diagnostics.TraceSource trace =
            new SeverityTraceSource(
                @"AudioEngine.IO.BlacklightStatusPushHandler");

        private readonly Dictionary<PortCoordinates, BlacklightDeviceInfo> deviceDictionary;
        private readonly FileInfo ooblNotBeingUsedDeviceManager;
        /// <summary>
        /// Guards only the dictionary. Announcing happens outside the lock, so event handlers never
        /// run while it is held.
        /// </summary>
        private readonly object objectToLockOnForDictionaryAccess = new Object();

        private readonly DspConnections dspConnections;

        internal BlacklightStatusPushHandler(DspConnections dspConnections)
        {
            this.dspConnections = dspConnections;

            deviceDictionary = new Dictionary<PortCoordinates, BlacklightDeviceInfo>();

            // The lockList handler is attached in the constructor, so a change can arrive before
            // any device is stored; such a change is ignored.
            ooblNotBeingUsedDeviceManager = new FileInfo(this.DspConnections);
            ooblNotBeingUsedDeviceManager.lockList += OnDeviceStatusChanged;
        }

        /// <summary>
        /// Returns the blacklight connection manager this handler is connected to.
        /// </summary>
        protected DspConnections DspConnections
        {
            get {return dspConnections;}
        }

        /// <summary>
        /// Indexes into the device map holding information about a particular device.
        /// </summary>
        internal struct PortCoordinates
        {
            private readonly RedundancyRank dspCoreRedundancyRank;
            private readonly int blacklightPortNumber;

            public PortCoordinates(RedundancyRank dspCoreRedundancyRank, int blacklightPortNumber)
            {
                this.dspCoreRedundancyRank = dspCoreRedundancyRank;
                this.blacklightPortNumber = blacklightPortNumber;
            }

            public RedundancyRank RedundancyRank
            {
                get{ return dspCoreRedundancyRank;}
            }

            public int BlacklightPortNumber
            {
                get{ return blacklightPortNumber;}
            }
        }

        /// <summary>
        /// Uniquely identifies the device and port for <c>BlacklightStatusPushHandler</c>.
        /// </summary>
        internal class PortEventArgs : EventArgs
        {
            private readonly PortCoordinates rankAndPort;

            public PortEventArgs(PortCoordinates rankAndPort)
            {
                this.rankAndPort = rankAndPort;
            }

            public PortEventArgs(RedundancyRank dspCoreRedundancyRank, int blacklightPortNumber)
            {
                this.rankAndPort = new PortCoordinates(dspCoreRedundancyRank, blacklightPortNumber);
            }

            public PortCoordinates RankAndPort
            {
                get {return rankAndPort;}
            }
        }

        internal abstract void HandleStatusMessage(TemplateEditor e);

        /// <summary>
        /// Called to update storage for a device and any device above it in the hierarchy
        /// and then to determine what this has meant for the overall state of the system.
        /// </summary>
        protected void UpdateDevice(BlacklightDeviceInfo foundDevice)
        {
            // The raw port index is converted to assigner numbering here. The status lookups
            // convert it the same way, so the dictionary key and the lookups agree.
            int port = AssignerRegularityHelper.ToRegular(AssignerRegularity.BlacklightPort, foundDevice.BlacklightPortIndex);
            RedundancyRank rank = foundDevice.DspCoreRedundancyRank;

            var portCoordinates = new PortCoordinates(rank, port);
            lock(objectToLockOnForDictionaryAccess)
            {
                // A later report for the same rank and port replaces the earlier one.
                deviceDictionary[portCoordinates] = foundDevice;
            }
            DetermineAndAnnounceBlacklightStatus(foundDevice);
        }

        /// <summary>
        /// Decides what events need to be announced, if any, based on a change in the detected status.
        /// </summary>
        /// <param name="foundDevice">The discovered device that was the cause of the change</param>
        private void DetermineAndAnnounceBlacklightStatus(BlacklightDeviceInfo foundDevice)
        {
            // HcType and the sample rate status have to be filled in before DeviceType is read. If
            // no status exists for the port, nothing is announced.
            if (!UpdateFromHcDeviceStatus(foundDevice))
            {
                return;
            }
            trace.TraceInformation("DetermineAndAnnounceBlacklightStatus({0})", foundDevice);
            BlacklightDeviceType? deviceType = foundDevice.DeviceType;

            if (!deviceType.HasValue)
            {
                trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
                                 "DetermineAndAnnounceBlacklightStatus({0}) failed to determine BL device type.", 
                                 foundDevice);
                return;
            }
            trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, String.Format("Sending Detected HC Device Type: {0} to listeners.", deviceType));

            // The header event is raised before the status-changed event, and both come from the
            // same thread that delivered the report.
            OnBlxHcHeaderStatusPushEvent(new DeviceList(foundDevice));
            OnBlacklightStatusChanged(new BlacklightDeviceSpecificationEventArgs(foundDevice.DeviceSpecification));
        }

        internal SampleRateStatus GetSampleRateStatus(RedundancyRank cores, int port)
        {
            GroupSite deviceStatus = ooblNotBeingUsedDeviceManager.ShowTreeNode(cores, port);
            // Returns null when the port has no status entry.
            return deviceStatus == null ? null : deviceStatus.SampleRateStatus;
        }

        private bool UpdateFromHcDeviceStatus(BlacklightDeviceInfo foundDevice)
        {
            RedundancyRank dspCores = foundDevice.DspCoreRedundancyRank;
            int port = AssignerRegularityHelper.ToRegular(AssignerRegularity.BlacklightPort, foundDevice.BlacklightPortIndex);
            GroupSite deviceStatus = ooblNotBeingUsedDeviceManager.ShowTreeNode(dspCores, port);
            
            if (deviceStatus == null)
            {
                trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
                                 "Could not get a HcDeviceStatus for Blacklight port {0}", port);
                return false;
            }

            foundDevice.DanteSampleRateStatus = deviceStatus.SampleRateStatus;
            foundDevice.HcType = deviceStatus.HcDeviceType;

            return true;
        }

        private void OnDeviceStatusChanged(Object sender, PortEventArgs e)
        {
            BlacklightDeviceInfo info;
            lock (objectToLockOnForDictionaryAccess)
            {
                // A change on a port that has never reported is dropped.
                if (!deviceDictionary.TryGetValue(e.RankAndPort, out info))
                {
                    return;
                }
            }
            if (info != null)
            {
                DetermineAndAnnounceBlacklightStatus(info);
            }
        }

        #region BlacklightStatusChanged
        /// <summary>
        /// An event that is raised whenever a Blacklight device is either connected or removed,
        /// both internally or externally.
        /// </summary>
        public event EventHandler<BlacklightDeviceSpecificationEventArgs> BlacklightStatusChanged;

        /// <summary>
        /// Announces that the status of the blacklight devices has changed.
        /// </summary>
        /// <param name="e">The event data describing the specific details of the change.</param>
        private void OnBlacklightStatusChanged(BlacklightDeviceSpecificationEventArgs e)
        {
            // The handler is copied first, so an unsubscribe on another thread cannot leave a null
            // handler between the check and the call.
            var handler = BlacklightStatusChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        #endregion

        /// <summary>
        /// Raised if the detected header status for a BL device has changed.
        ///
        /// This version passes information about the device.
        /// </summary>
        public event EventHandler<DeviceList> BlxHcHeaderStatusPushEvent;

        /// <summary>
        /// Raises TheBlxHcHeaderStatusPushEvent event when called.
        /// </summary>
        /// <param name="device">Datastructure containing the information about the device.</param>
        private void OnBlxHcHeaderStatusPushEvent(DeviceList device)
        {
            var handler = BlxHcHeaderStatusPushEvent;
            if (handler != null)
            {
                handler(this, device);
            }
        }
    }
}
