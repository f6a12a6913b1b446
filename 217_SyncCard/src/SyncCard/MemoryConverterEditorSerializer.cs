/*
 * Publishes the sync card core firmware version to displays as a one-entry version list. Setting
 * PublishSelection stores the major version and pushes it at once through a nested assigner
 * function. That function is created once in the constructor and held in a readonly field, so
 * every set reuses the same instance.
 */
using System.Globalization;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using Options;
using SyncCard;

namespace SyncCard
{
    internal class MemoryConverterEditorSerializer
    {
        #region Constructor

        /// <summary>
        /// The function must exist before PublishSelection is set, because the setter calls it
        /// without a null check.
        /// </summary>
        public MemoryConverterEditorSerializer()
        {
            // Set up firmware version functions
            firmwareVersionFunction = new MemoryConverterEditorSerializer.CoreFirmwareVersionFunction();
        }

        #endregion

        #region Public properties

        public ushort PublishSelection
        {
            get => coreFirmwareVersion;
            set
            {
                coreFirmwareVersion = value;
                // The minor version is always passed as 0, which SendVersion turns into an empty
                // string, and the status text is fixed; for example, setting 3 sends major "3",
                // minor "" and status "Up to date".
                firmwareVersionFunction.SendVersion(coreFirmwareVersion, 0, "Up to date");
            }
        }

        #endregion

        #region Private variables

        #region Variables associated with public properties

        private ushort coreFirmwareVersion;

        #endregion

        private readonly MemoryConverterEditorSerializer.CoreFirmwareVersionFunction firmwareVersionFunction;

        #endregion

        #region Assigner functions

        private sealed class CoreFirmwareVersionFunction : AssignerFunction
        {
            public CoreFirmwareVersionFunction()
                : base("SyncCardCoreFirmwareVersionData", AssignerRegularity.Constant, 0, 0, DisplayAs.VersionList, null,
                    InputValidity.None, OutputValidity.Always, DisplayUnits.None, LedColourType.Off, true)
            {
            }

            public void SendVersion(ushort majorVersion, ushort minorVersion, string status, bool updateAvailable = false)
            {
                // A zero version is shown as an empty string rather than "0"; other values use the
                // invariant culture, so 12 always becomes "12" whatever the locale.
                string major = majorVersion == 0 ? string.Empty : majorVersion.ToString(CultureInfo.InvariantCulture);
                string minor = minorVersion == 0 ? string.Empty : minorVersion.ToString(CultureInfo.InvariantCulture);
                // The display name is picked from the option flag on every send, so a change to
                // the flag shows on the next publish.
                string name = Options.Options.IsBroadcastFamily ? "TCM1 Core" : "Sync Card Core";
                // The list always holds exactly one entry.
                VersionListValueEventArgs versionArgs = new VersionListValueEventArgs(new VersionData[]
                {
                    new VersionData(name, major, minor, status, updateAvailable, "Update", 0, 0, 0)
                });
                SendToDisplays(versionArgs);
            }

            protected override void Input(ValueEventArgs e)
            {
            }
        }

        #endregion
    }
}
