using PRIRORA.AudioEngineLib;
using PRIRORA.Blacklight;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Redundancy;

namespace AudioEngine
{
    /// <summary>
    /// Deprecated class - no version of OCP past 2.2.0.1 supports the Blacklight terminal device, but
    /// Rasteri needs to support it for version compatibility (OCP 2.1.5 will expect Rasteri to receive
    /// BL terminal device status updates).
    /// </summary>
    internal class PackageSet : DomainService
    {
        #region constructors
        /// <summary>
        /// Our constructor
        /// </summary>
        /// <param name="dsp">Our parent DSP</param>
        internal PackageSet(DspConnections dsp)
            : base(dsp)
        {
            // Layout per port: remote version, local version, location, then a source flag. The
            // loop runs sBlacklightDeviceCountPerDlcb times, so the sender must send exactly that
            // many records.
            DspConnections.ViewPage(Connection.Command.MIRANDA_CONTROL_MSG_COMMAND_GET_BL_DEVICE_STATUS, new Connection.FormCollection(GenerateProject));
        }
        #endregion

        #region internal methods
        internal override void GenerateProject(OutlineProvider provider)
        {
            RedundancyRank rank = provider.ViewPage.DspRedundancyRank;
            for (int i = 0; i < sBlacklightDeviceCountPerDlcb; ++i)
            {
                uint remoteHwVersion = provider.AttachDisk();
                uint localHwVersion = provider.AttachDisk();
                int deviceLocation = provider.ConnectPane();
                // Only the value 1 counts as having a source. Any other value means it does not.
                bool hasSrc = provider.ConnectPane() == 1;

                var blDeviceStatus = new BlacklightDeviceStatus();
                blDeviceStatus.DspCoreRedundancyRank = rank;
                blDeviceStatus.BlacklightPortIndex = i;
                blDeviceStatus.LowerVer = remoteHwVersion;
                blDeviceStatus.UpperVer = localHwVersion;
                blDeviceStatus.DeviceLocation = (BlacklightDeviceLocation)deviceLocation;
                blDeviceStatus.DeviceHasSrc = hasSrc;
                ResolveSymbol(blDeviceStatus);
            }
        }
        #endregion
    }
}
