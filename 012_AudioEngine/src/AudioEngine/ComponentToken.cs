/*
 * Reads a DSP's reply on quiet-upgrade support and turns it into Blacklight device status for two
 * ports. The constructor registers GenerateProject for that command. Each reply from the active
 * connection gives four hardware version words, read in order. They are split into two
 * BlacklightDeviceStatus objects that go to the base ResolveSymbol, which stores them and may
 * announce them.
 */
using PRIRORA.AudioEngineLib;
using PRIRORA.Blacklight;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Redundancy;

namespace AudioEngine
{
    /// <summary>
    /// Handles Blacklight commands used by Dulcie
    /// </summary>
    internal class ComponentToken : DomainService
    {
        #region constructors
        /// <summary>
        /// Our constructor
        /// </summary>
        /// <param name="dsp">Our parent DSP</param>
        internal ComponentToken(DspConnections dsp)
            : base(dsp)
        {
            // GenerateProject runs only after this registration, so it is done at construction.
            DspConnections.ViewPage(Connection.Command.MIRANDA_CONTROL_MSG_COMMAND_GET_BL_DEVICE_QUIET_UPGRADE_SUPPORT_STATUS, new Connection.FormCollection(GenerateProject));
        }
        #endregion

        #region internal methods
        internal override void GenerateProject(OutlineProvider provider)
        {
            // Replies from connections that are not active are dropped before any fields are read.
            if (!DspConnections.MessageSourceIsActiveConnection(provider.ViewPage))
            {
                return;
            }

            // Got a supports quiet upgrade response from OrangeCoast.  Store the message.
            uint bkPort0HwVersion = provider.AttachDisk();         // Blacklight port 0
            // The four reads consume the message in order, so reordering them changes which port
            // gets which version.
            uint bkPort1HwVersion = provider.AttachDisk();         // Blacklight port 1
            uint bkPort2HwVersion = provider.AttachDisk();         // Blacklight port 2
            uint bkPort3HwVersion = provider.AttachDisk();         // Blacklight port 3
            RedundancyRank rank = provider.ViewPage.DspRedundancyRank;
            var blDeviceStatus = new BlacklightDeviceStatus();
            blDeviceStatus.BlacklightPortIndex = 0;
            blDeviceStatus.LowerVer = bkPort0HwVersion;
            // Index 0 takes words 0 and 2 as lower and upper versions, and index 1 takes words 1
            // and 3.
            blDeviceStatus.UpperVer = bkPort2HwVersion;
            blDeviceStatus.DspCoreRedundancyRank = rank;
            ResolveSymbol(blDeviceStatus);
            // A new object is needed because ResolveSymbol keeps the one it is given in its
            // dictionary.
            blDeviceStatus = new BlacklightDeviceStatus();
            blDeviceStatus.BlacklightPortIndex = 1;
            blDeviceStatus.LowerVer = bkPort1HwVersion;
            blDeviceStatus.UpperVer = bkPort3HwVersion;
            blDeviceStatus.DspCoreRedundancyRank = rank;
            ResolveSymbol(blDeviceStatus);
        }
        #endregion
    }
}
