/*
 * Tracks and displays the firmware version of the external 151 card on one blacklight port. It
 * creates a version node and an update node bound to itself and starts with the version row
 * cleared. Each device status clears the row for Unknown, Single and Twin boards, or reports the
 * version of the listed card-hosting types against StreamInvoker.RequiredVersion. For any other
 * type, or a null type, the row is left unchanged.
 */
using System;
using PRIRORA.Blacklight;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.NetworkTypes.IODevice;
using System.Text;
using PRIRORA.UtilsLib;
using System.Diagnostics;

namespace AudioEngine
{

    /// <summary> 
    /// Holds the code to control updates to external 151 cards.
    /// </summary>
    internal class ProjectAttribute
    {
        private static readonly SeverityTraceSource Trace = new SeverityTraceSource("External151Card");
        private readonly ControlSerializer versionNode;
        private uint currentVersion;
        private readonly int blacklightPortIndex;

        public ProjectAttribute(int blacklightPortIndex)
        {
            this.blacklightPortIndex = blacklightPortIndex;

            this.versionNode = new ControlSerializer(this);
            // The update node is not stored here; it is constructed with this instance.
            new PathSettings(this);

            this.JoinCommand();
        }

        public uint CurrentVersion
        {
            get { return this.currentVersion; }
            private set { this.currentVersion = value; }
        }

        public int BlacklightPortIndex
        {
            get { return this.blacklightPortIndex; }
        }

        /// <summary>
        /// Required version 0 means no update file. Unlike the 051 cards, the update flag stays
        /// true when the versions match, so only a missing file disables it.
        /// </summary>
        public void ConnectEmulator(string name, uint currentVersion, uint requiredVersion)
        {
            this.CurrentVersion = currentVersion;

            if (requiredVersion == 0)
            {
                this.versionNode.AllocateSymbol(name, this.CurrentVersion, requiredVersion, "Error: Missing update file", false);
            }
            else if (this.CurrentVersion == requiredVersion)
            {
                this.versionNode.AllocateSymbol(name, this.CurrentVersion, requiredVersion, "Up to date", true);
            }
            else
            {
                this.versionNode.AllocateSymbol(name, this.CurrentVersion, requiredVersion, "Update required (refer to install notes)", true);
            }
        } // ConnectEmulator

        internal void JoinCommand()
        {
            this.versionNode.ResolveActivator();
        }

        public void ChangeVector(BlacklightDeviceStatus deviceStatus)
        {
            // A status without a device type is ignored entirely.
            if (deviceStatus.DeviceType.HasValue)
            {
                switch (deviceStatus.DeviceType.Value)
                {
                    // Types not listed below return without touching the display, keeping whatever
                    // row it showed last.
                    default:
                        return;
                    case BlacklightDeviceType.Unknown:
                        this.JoinCommand();
                        break;
                    case BlacklightDeviceType.Single:
                        Trace.TraceEvent(TraceEventType.Information, 0, "SetDeviceType - ResetCurrentVersion as we do not handle BlacklightDeviceType.Single");
                        this.JoinCommand();
                        break;

                    case BlacklightDeviceType.Twin:
                        Trace.TraceEvent(TraceEventType.Information, 0, "SetDeviceType - ResetCurrentVersion as we do not handle BlacklightDeviceType.Twin");
                        this.JoinCommand();
                        break;

                    case BlacklightDeviceType.Quad:
                    case BlacklightDeviceType.Ethernet:
                    case BlacklightDeviceType.OpticalUsb:
                    case BlacklightDeviceType.DanteHardwareController:
                    case BlacklightDeviceType.BlacklightVideoBridge:
                    case BlacklightDeviceType.XLightVideoBridge:

                        // LowerVer minus 0x8000 is taken as the version, so 0x8005 becomes 5; a
                        // value below 0x8000 wraps to a large uint in the default unchecked
                        // context.
                        uint currentVersion = deviceStatus.LowerVer - 0x8000;

                        StringBuilder name = new StringBuilder();
                        AppendCardName(deviceStatus.DeviceType, name);
                        // The name ends with the port's regular value for External051CardFirmware,
                        // after the card label.
                        name.Append(AssignerRegularityHelper.ToRegular(AssignerRegularity.External051CardFirmware, this.BlacklightPortIndex));
                        this.ConnectEmulator(name.ToString(), currentVersion, StreamInvoker.RequiredVersion);
                        break;
                }

            }
        }

        /// <summary>
        /// Only the two bridge types have their own names; every other type, null included, is
        /// labelled as a ZenleLin card.
        /// </summary>
        private static void AppendCardName(BlacklightDeviceType? deviceType, StringBuilder name)
        {
            PriroraAssert.Assert(deviceType != null);

            if (deviceType != null)
            {
                switch (deviceType.Value)
                {
                    case BlacklightDeviceType.BlacklightVideoBridge:
                        name.Append("BLII Bridge 151 Card ");
                        return;
                    case BlacklightDeviceType.XLightVideoBridge:
                        name.Append("X-Light Bridge 151 Card ");
                        return;
                }
            }

            // Each label ends with a space so the appended port value is separated from it.
            name.Append("ZenleLin 151 Card ");
        }
    }
}
