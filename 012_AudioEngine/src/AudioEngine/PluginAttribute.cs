/*
 * Tracks one external 151 card on a Blacklight port and publishes its version through a
 * ProcessSite. A device status change goes to DisconnectPage, which either resets the published
 * entry or, for supported device types, builds a name from the card type and regular. It then
 * passes the reported version to LoadMenu, which compares it with
 * DockingPaneStream.RequiredVersion and picks the status text. The constructor publishes the reset
 * entry once.
 */
using System;
using System.Diagnostics;
using System.Text;
using PRIRORA.Blacklight;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace AudioEngine
{
    internal class PluginAttribute
    {
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("External151Card");

        private uint currentVersion;

        private readonly int blacklightPortIndex;

        private readonly ProcessSite versionFunction;

        public uint CurrentVersion
        {
            get
            {
                return currentVersion;
            }
            private set
            {
                currentVersion = value;
            }
        }

        public int BlacklightPortIndex
        {
            get
            {
                return blacklightPortIndex;
            }
        }

        public PluginAttribute(int blacklightPortIndex)
        {
            // Must be set before the ProcessSite is built, because its constructor reads
            // BlacklightPortIndex to choose the regular.
            this.blacklightPortIndex = blacklightPortIndex;
            versionFunction = new ProcessSite(this);
            _ = new XmlFileList(this);
            GenerateAssembly();
        }

        /// <summary>
        /// A required version of zero marks the update file as missing and sets no update flag.
        /// Otherwise the entry is flagged for update whether or not the versions match, and only
        /// the status text differs. For example, version 3 with required 3 gives Up to date, and 2
        /// with required 3 gives Update required.
        /// </summary>
        public void LoadMenu(string name, uint version, uint requiredVersion)
        {
            CurrentVersion = version;
            if (requiredVersion == 0)
            {
                versionFunction.ExitResource(name, CurrentVersion, requiredVersion, "Error: Missing update file", markForUpdate: false);
            }
            else if (CurrentVersion == requiredVersion)
            {
                versionFunction.ExitResource(name, CurrentVersion, requiredVersion, "Up to date", markForUpdate: true);
            }
            else
            {
                versionFunction.ExitResource(name, CurrentVersion, requiredVersion, "Update required (refer to install notes)", markForUpdate: true);
            }
        }

        internal void GenerateAssembly()
        {
            versionFunction.ResolveDatabase();
        }

        public void DisconnectPage(BlacklightDeviceStatus status)
        {
            // A status without a device type is ignored and leaves the published entry unchanged.
            BlacklightDeviceType? deviceType = status.DeviceType;
            if (!deviceType.HasValue)
            {
                return;
            }
            // None, single and twin reset the entry to no current version; the six listed types go
            // on to publish a version; any other value returns without publishing.
            switch (deviceType.GetValueOrDefault())
            {
                case BlacklightDeviceType.none:
                    GenerateAssembly();
                    return;
                case BlacklightDeviceType.singleAnalogueOrDante:
                    trace.TraceEvent(TraceEventType.Information, 0, "SetDeviceType - ResetCurrentVersion as we do not handle BlacklightDeviceType.Single");
                    GenerateAssembly();
                    return;
                case BlacklightDeviceType.twinAnalogueOrDante:
                    trace.TraceEvent(TraceEventType.Information, 0, "SetDeviceType - ResetCurrentVersion as we do not handle BlacklightDeviceType.Twin");
                    GenerateAssembly();
                    return;
                case BlacklightDeviceType.zenleLin:
                case BlacklightDeviceType.thunderbolt:
                case BlacklightDeviceType.waveFpga:
                case BlacklightDeviceType.mCardHamon:
                case BlacklightDeviceType.blii:
                case BlacklightDeviceType.xlight:
                    break;
                default:
                    return;
            }
            // The published version is LowerVer minus 32768; for example, a LowerVer of 32773
            // gives 5.
            uint version = status.LowerVer - 32768;
            StringBuilder stringBuilder = new StringBuilder();
            AppendCardName(deviceType, stringBuilder);
            stringBuilder.Append(AssignerRegularityHelper.ToRegular(AssignerRegularity.external, BlacklightPortIndex));
            LoadMenu(stringBuilder.ToString(), version, DockingPaneStream.RequiredVersion);
        }

        /// <summary>
        /// blii and xlight get their own names; every other value, including zenleLin, thunderbolt,
        /// waveFpga and mCardHamon, gets the default ZenleLin name. The caller then appends the
        /// regular.
        /// </summary>
        private static void AppendCardName(BlacklightDeviceType? deviceType, StringBuilder builder)
        {
            PriroraAssert.Assert(deviceType.HasValue);
            BlacklightDeviceType? blacklightDeviceType = deviceType;
            if (blacklightDeviceType.HasValue)
            {
                switch (blacklightDeviceType.GetValueOrDefault())
                {
                    case BlacklightDeviceType.blii:
                        builder.Append("BLII Bridge 151 Card ");
                        return;
                    case BlacklightDeviceType.xlight:
                        builder.Append("X-Light Bridge 151 Card ");
                        return;
                }
            }
            builder.Append("ZenleLin 151 Card ");
        }
    }
}
