/*
 * Publishes one core version entry to the displays through a private nested assigner function. The
 * constructor creates that function once. Setting EnableQueue stores the value and passes it
 * straight to SendVersion, which turns the numbers into text, picks the core name and sends a
 * one-entry version list with SendToDisplays. Input sent to the function is discarded.
 */
using System.Globalization;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace SyncCard
{
    class ActionTypeDatabaseEditor
    {
        public ActionTypeDatabaseEditor()
        {
            firmwareVersionData = new FirmwareVersionFunction();
        }

        /// <summary>
        /// Backing value for EnableQueue. The getter returns it without touching the displays.
        /// </summary>
        private ushort outputId;

        /// <summary>
        /// Stores the value and sends it to the displays as the core version, marked "Up to date".
        /// </summary>
        public ushort EnableQueue
        {
            get { return this.outputId; }
            set
            {
                this.outputId = value;
                // The sub-version is fixed at 0, so the sub-version text sent is always empty.
                this.firmwareVersionData.SendVersion(this.outputId, 0, "Up to date", false);
            }
        }

        private readonly FirmwareVersionFunction firmwareVersionData;

        private sealed class FirmwareVersionFunction : AssignerFunction
        {
            public FirmwareVersionFunction()
                : base(
                    "SyncCardCoreFirmwareVersionData",
                    AssignerRegularity.Unused,
                    0,
                    0,
                    DisplayAs.DataReady,
                    null,
                    InputValidity.Unused,
                    OutputValidity.Output,
                    DisplayUnits.Default,
                    LedColourType.None,
                    true
                )
            {
            }

            public void SendVersion(ushort version, ushort subVersion, string status, bool flagged)
            {
                // Zero becomes an empty string rather than "0": version 0 sends "", version 12
                // sends "12". The invariant culture keeps the digits independent of the machine's
                // locale.
                string coreVersion = version == 0 ? string.Empty : version.ToString(CultureInfo.InvariantCulture);
                string subVersionText = subVersion == 0 ? string.Empty : subVersion.ToString(CultureInfo.InvariantCulture);
                // Chooses between two fixed display names based on the IsBroadcastFamily option.
                string coreName = Options.Options.IsBroadcastFamily ? "TCM1 Core" : "Sync Card Core";

                var e = new VersionListValueEventArgs(new[]
                {
                    new VersionData(
                        coreName,
                        coreVersion,
                        subVersionText,
                        status,
                        flagged,
                        0,
                        0,
                        0)
                });

                SendToDisplays(e);
            }

            /// <summary>
            /// Left empty, so values arriving from displays have no effect.
            /// </summary>
            protected override void Input(ValueEventArgs e)
            {
            }
        }
    }
}
