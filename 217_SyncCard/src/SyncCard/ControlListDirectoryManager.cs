/*
 * Holds the sync card core firmware version and publishes it to displays through an assigner
 * function each time it is set. The property setter stores the value, then VersionFunction sends
 * one version entry with no update version and status "Up to date".
 */
namespace SyncCard
{
    using PRIRORA.AssignerLib;
    using PRIRORA.NetworkTypes;
    using System.Globalization;

    internal class ControlListDirectoryManager
    {
        private ushort coreVersion;
        private readonly VersionFunction versionFunction;

        public ControlListDirectoryManager()
        {
            this.versionFunction = new VersionFunction();
        }

        public ushort ConnectToolbox
        {
            get => this.coreVersion;
            // Setting always republishes, even when the value is unchanged.
            set 
            {
                this.coreVersion = value;
                this.versionFunction.SendVersion(this.coreVersion, 0, "Up to date");
            }
        }

        private sealed class VersionFunction : AssignerFunction
        {
            public VersionFunction() : base("SyncCardCoreFirmwareVersionData", AssignerRegularity.TransientValue, 0, 0, DisplayAs.SyncCardVersion, null)
            {
            }

            public void SendVersion(ushort currentVersion, ushort updateVersion, string status, bool updateAvailable = false)
            {
                // Zero gives an empty string: a version of 0 shows blank, and 312 shows "312". The
                // update version is treated the same way.
                string name = (currentVersion == 0) ? string.Empty : currentVersion.ToString(CultureInfo.InvariantCulture);
                string update = (updateVersion == 0) ? string.Empty : updateVersion.ToString(CultureInfo.InvariantCulture);
                string family = Options.Options.IsBroadcastFamily ? "TCM1 Core" : "Sync Card Core";
                VersionListValueEventArgs e = new VersionListValueEventArgs(new VersionData[]
                {
                    new VersionData(family, name, update, status, updateAvailable, "Update", 0, 0, 0)
                });
                base.SendToDisplays(e);
            }

            /// <summary>
            /// Left empty, so values sent to this function from displays are ignored.
            /// </summary>
            protected override void Input(ValueEventArgs e)
            {
            }
        }
    }
}
