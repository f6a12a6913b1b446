namespace PRIRORA.Blacklight
{
    using System;
    using System.Collections.Generic;

    using PRIRORA.NetworkTypes;
    using PRIRORA.NetworkTypes.IODevice;
    using PRIRORA.NetworkTypes.Redundancy;

    /// <summary>    
    /// The purpose if this class is to receive and store the Blacklight device type changes
    /// This singleton class is about remembering the device type setting state of the system
    /// </summary>
    public class BlacklightDeviceTypeChangeAnnouncer
    {
        /// <summary>
        /// The default device type is no device
        /// </summary>
        public const BlacklightDeviceType DefaultDeviceType = BlacklightDeviceType.NoDevice;

        /// <summary>
        /// Event invoked whenever a device type has changed
        /// </summary>
        public event EventHandler<BlacklightDeviceTypeEventArgs> DeviceTypeChanged;

        /// <summary>
        /// Singleton instance reference
        /// </summary>
        private static BlacklightDeviceTypeChangeAnnouncer instance;

        /// <summary>
        /// Stores a device type for each Blacklight card within each redundancy mode
        /// </summary>
        private Dictionary<RedundancyRank, BlacklightDeviceType[]> deviceTypesByDspCoreRedundancyRank;

        /// <summary>
        /// The number of elements in each instance in relation to deviceTypesByDspCoreRedundancyRank
        /// </summary>
        private readonly int blacklightCardCountPerDspCore = AssignerRegularityHelper.Max(AssignerRegularity.Blacklight) * 2;

        /// <summary>
        /// Singleton constructor
        /// </summary>
        public BlacklightDeviceTypeChangeAnnouncer()
        {
            // The newest instance replaces any earlier one as Instance, even before its own
            // dictionary is built.
            Instance = this;

            // One array per RedundancyRank value, each sized blacklightCardCountPerDspCore, so
            // every rank has a slot for every card.
            this.DeviceTypesByDspCoreRedundancyRank = new Dictionary<RedundancyRank, BlacklightDeviceType[]>();
            foreach (var rank in Enum.GetValues(typeof(RedundancyRank)))
            {
                this.DeviceTypesByDspCoreRedundancyRank.Add((RedundancyRank)rank, new BlacklightDeviceType[this.blacklightCardCountPerDspCore]);
            }

            // Fills every slot with NoDevice and raises one event per slot; handlers attached
            // later in this constructor's caller will not see these events.
            this.ResetDeviceTypes();
        }

        /// <summary>
        /// Gets the instance of BlacklightDeviceTypeChangeAnnouncer that will be used by the application
        /// </summary>
        public static BlacklightDeviceTypeChangeAnnouncer Instance
        {
            get
            {
                return instance;
            }

            private set
            {
                instance = value;
            }
        }

        /// <summary>
        /// Gets the dictionary of device types
        /// </summary>
        public Dictionary<RedundancyRank, BlacklightDeviceType[]> DeviceTypesByDspCoreRedundancyRank
        {
            get
            {
                return this.deviceTypesByDspCoreRedundancyRank;
            }

            private set
            {
                this.deviceTypesByDspCoreRedundancyRank = value;
            }
        }
        
        /// <summary>
        /// Resets all internal state regarding the device types
        /// </summary>
        public void ResetDeviceTypes()
        {
            // Keys are not added or removed here, so writing into the arrays while enumerating the
            // keys is allowed.
            foreach (var rank in this.DeviceTypesByDspCoreRedundancyRank.Keys)
            {
                var deviceTypes = this.DeviceTypesByDspCoreRedundancyRank[rank];
                for (int index = 0; index < deviceTypes.Length; ++index)
                {
                    deviceTypes[index] = BlacklightDeviceType.NoDevice;
                    this.OnDeviceTypeChanged(new BlacklightDeviceTypeEventArgs(rank, index, BlacklightDeviceType.NoDevice));
                }
            }
        }

        /// <summary>
        /// Sets the device type requested by the source and announces the change.
        /// 
        /// Returns true if the device type was successfully set, false otherwise
        /// </summary>
        public bool SetDeviceType(RedundancyRank dspCoreRedundancyRank, int index, BlacklightDeviceType deviceType)
        {
            // A rank missing from the dictionary throws KeyNotFoundException, but an index out of
            // range only returns false.
            BlacklightDeviceType[] deviceTypes = this.DeviceTypesByDspCoreRedundancyRank[dspCoreRedundancyRank];

            if (index < 0 || index >= deviceTypes.Length)
            {
                return false;
            }

            // The change is announced even if the new type equals the stored one.
            deviceTypes[index] = deviceType;
            this.OnDeviceTypeChanged(new BlacklightDeviceTypeEventArgs(dspCoreRedundancyRank, index, deviceType));

            return true;
        }

        /// <summary>
        /// Invokes the DeviceTypeChanged event
        /// </summary>
        private void OnDeviceTypeChanged(BlacklightDeviceTypeEventArgs e)
        {
            // The handler is copied to a local so an unsubscribe between the null check and the
            // call cannot cause a NullReferenceException.
            EventHandler<BlacklightDeviceTypeEventArgs> handler = this.DeviceTypeChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// This links the announcer to the announcee and keeps the device type state up to date on the Blacklight card type
        /// </summary>
        public void SetBlacklightHardwareStatusChangeAnnouncer(IAnnouncesBlacklightHardwareStatusChanges announcesBlacklightHardwareStatusChanges)
        {
            // Each call adds another subscription; linking the same source twice makes every
            // status change be applied twice.
            announcesBlacklightHardwareStatusChanges.BlacklightStatusChanged += this.BlacklightStatusChanged;
        }

        /// <summary>
        /// This method will be called when a blacklight status change has been announced
        /// </summary>
        private void BlacklightStatusChanged(object sender, BlacklightStatusEventArgs e)
        {
            // The result is ignored, so status reports with an out-of-range card index are dropped
            // silently.
            this.SetDeviceType(e.DspCoreRedundancyRank, e.BlacklightCardIndex, e.DeviceType);
        }
    }
}
