using System;
using System.Globalization;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.AssignerTags;

namespace SyncCard
{
    /// <summary>
    /// Holds the card's core firmware version and republishes it to displays through a private
    /// assigner function whenever it is set.
    /// </summary>
    internal class ConfigFactoryConditionSet
    {
        private ushort coreVersion;

        private readonly ConfigFactoryConditionSet.CoreVersionInvoker
            versionInvoker; // core version value object


        /// <summary>
        ///     default constructor
        /// </summary>
        public ConfigFactoryConditionSet()
        {
            versionInvoker = new CoreVersionInvoker();
        }


        /// <summary>
        ///     Provides access to the value of the core version property of the core version value object
        /// </summary>
        public ushort DeleteStore
        {
            get { return coreVersion; }
            set
            {
                // Stored before sending so the getter already returns the new value while displays
                // are updated.
                coreVersion = value;

                // Every set is sent, even an unchanged value; sub-version is always 0 and status
                // is always "Up to date", so displays never show a sub-version from here.
                versionInvoker.SendVersion(coreVersion, 0, "Up to date");
            }
        }

        /// <summary>
        ///     private input invoker class, never receives inputs, only sends the version it is given to the displays
        /// </summary>
        private sealed class CoreVersionInvoker : AssignerFunction
        {
            public CoreVersionInvoker()
                : base("SyncCardCoreFirmwareVersionData", AssignerRegularity.Standby, 0, 0, DisplayAs.CoreVersion)
            {
            }


            /// <summary>
            /// Builds a single-entry version list for displays; zero version or sub-version numbers
            /// become empty text rather than "0".
            /// </summary>
            public void SendVersion(ushort versionNumber, ushort subVersionNumber, string status,
                bool statusFlag = false)
            {
                // Invariant culture keeps the digits the same whatever the machine's locale, e.g.
                // 412 is always "412".
                var versionText = versionNumber == 0
                    ? String.Empty
                    : versionNumber.ToString(CultureInfo.InvariantCulture);
                var subVersionText = subVersionNumber == 0
                    ? String.Empty
                    : subVersionNumber.ToString(CultureInfo.InvariantCulture);
                // The device label shown depends on the product family option, so the same version
                // appears under different names.
                var deviceName = Options.Options.IsBroadcastFamily ? "TCM1 Core" : "Sync Card Core";
                var versionArgs = new VersionListValueEventArgs(new[]
                {
                    new VersionData(deviceName, versionText, subVersionText, status, statusFlag, 0, 0, 0)
                });
                SendToDisplays(versionArgs);
            }

            /// <summary>
            /// Left empty on purpose: this function only publishes, so any input it gets is
            /// dropped.
            /// </summary>
            protected override void Input(ValueEventArgs e)
            {
                // we never receive any input
            }
        }
    }
}
