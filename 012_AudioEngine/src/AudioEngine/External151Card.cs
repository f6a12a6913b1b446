/*
 * Tracks the firmware state of one external 151 card on a Blacklight port and publishes it through
 * its version-list function. Device status updates arrive through SetDeviceType. For the 151 card
 * types it derives the running version from the status, builds a display name and compares the
 * version with the shared required version from StubSet. Any other type either clears the display
 * or is ignored. SetVersions chooses the status text, and the action flag is set whenever an
 * update file exists. The port index is fixed at construction and also selects the channel of the
 * export button function created alongside.
 */
using System.Diagnostics;
using System.Text;
using PRIRORA.AssignerLib;
using PRIRORA.Blacklight;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Severity;
using PRIRORA.TempestUtils;
using PRIRORA.UtilsLib;

namespace AudioEngine
{
    internal class External151Card
    {
        private readonly External151CardVersionData versionData;
        private readonly int blacklightPortIndex;
        private uint currentVersion;
        /// <summary>
        /// The port index must be stored before the two functions are built, because their base
        /// constructors read BlacklightPortIndex; the reset comes last because it sends through
        /// versionData.
        /// </summary>
        public External151Card(int portIndex)
        {
            blacklightPortIndex = portIndex;
            versionData = new External151CardVersionData(this);

            new External151CardUpdateFunction(this);

            ResetCurrentVersion();
        }
        private static readonly SeverityTraceSource Log = new SeverityTraceSource("External151Card");
        /// <summary>
        /// Gets the current version of the firmware.
        /// </summary>
        /// <value>The current version.</value>
        public uint CurrentVersion
        {
            get { return currentVersion; }
            private set { currentVersion = value; }
        }

        public int BlacklightPortIndex
        {
            get { return blacklightPortIndex; }
        }

        /// <summary>
        /// Example: with current 12 and required 12 the card shows "Up to date". With required 0,
        /// meaning no readable version file, it shows the missing-file error whatever the current
        /// version is. If current is 0 the version data sends an empty list, so no status text
        /// appears.
        /// </summary>
        public void SetVersions(string name, uint current, uint required)
        {
            CurrentVersion = current;

            if (required == 0)
            {
                versionData.SendVersionData(name, CurrentVersion, required, "Error: Missing update file", false);
            }
            else if (CurrentVersion == required)
            {
                versionData.SendVersionData(name, CurrentVersion, required, "Up to date", true);
            }
            else
            {
                versionData.SendVersionData(name, CurrentVersion, required, "Update required (refer to install notes)", true);
            }
        }

        internal void ResetCurrentVersion()
        {
            versionData.ClearVersion();
        }

        /// <summary>
        /// A null device type leaves the display unchanged, as do Dante and unlisted types; None,
        /// Single and Twin clear it.
        /// </summary>
        public void SetDeviceType(BlacklightDeviceStatus status)
        {
            BlacklightDeviceType? type = status.DeviceType;
            if (type != null)
            {
                switch (type.GetValueOrDefault())
                {
                    case BlacklightDeviceType.None:
                        ResetCurrentVersion();
                        return;
                    case BlacklightDeviceType.Single:
                        Log.TraceEvent(TraceEventType.Information,0, "SetDeviceType - ResetCurrentVersion as we do not handle BlacklightDeviceType.Single");
                        ResetCurrentVersion();
                        return;
                    case BlacklightDeviceType.Twin:
                        Log.TraceEvent(TraceEventType.Information,0, "SetDeviceType - ResetCurrentVersion as we do not handle BlacklightDeviceType.Twin");
                        ResetCurrentVersion();
                        return;
                    case BlacklightDeviceType.Dante:
                        return;
                    case BlacklightDeviceType.ZenleLin151Card:
                    case BlacklightDeviceType.ZenleLin151SrcCard:
                    case BlacklightDeviceType.ZenleLin151LiveCard:
                    case BlacklightDeviceType.ZenleLin151SysTCard:
                    case BlacklightDeviceType.BliiBridge151LegacyCard:
                    case BlacklightDeviceType.XlightBridge151LegacyCard:
                        {
                            // The reported LowerVer less 0x8000 is taken as the running firmware
                            // version.
                            uint upvp = status.LowerVer - 0x8000;

                            StringBuilder sb = new StringBuilder();

                            // The display name is the card label with its trailing space, followed
                            // by ToRegular's text for this port.
                            AppendCardName(type, sb);

                            sb.Append(AssignerRegularity.External151.ToRegular(BlacklightPortIndex));

                            SetVersions(sb.ToString(), upvp, StubSet.RequiredVersion);

                            break;
                        }
                    default:
                        return;
                }
            }
        }

        /// <summary>
        /// Only the two bridge legacy types get their own label. Every other type, including null
        /// if the assertion does not stop execution, gets the ZenleLin label. Each label ends in a
        /// space so the appended regular text is separated from it.
        /// </summary>
        private static void AppendCardName(BlacklightDeviceType? type, StringBuilder builder)
        {
            PriroraAssert.Assert(type != null);

            if (type != null)
            {
                switch (type.GetValueOrDefault())
                {
                    case BlacklightDeviceType.BliiBridge151LegacyCard:
                        builder.Append("BLII Bridge 151 Card ");
                        return;
                    case BlacklightDeviceType.XlightBridge151LegacyCard:
                        builder.Append("X-Light Bridge 151 Card ");
                        return;
                }
            }

            builder.Append("ZenleLin 151 Card ");
        }
    }
}
