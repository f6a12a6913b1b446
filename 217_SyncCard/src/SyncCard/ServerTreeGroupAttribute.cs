/*
 * Reports the sync card core firmware version to displays. Setting AttachConnection stores the
 * number and immediately calls the nested function's SendVersion with build 0, status "Up to date"
 * and not-current. SendVersion wraps the data in a one-entry version list and passes it to
 * SendToDisplays. Reading the property returns the stored number and sends nothing.
 */
using System.Globalization;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace SyncCard
{
    /// <summary>
    /// This Function class provides for communicating the software and firmware versions.
    /// </summary>
    internal class ServerTreeGroupAttribute
    {
        private ushort _coreVersion;
        private readonly CoreVersionFunction _coreVersionFunction;

        public ServerTreeGroupAttribute()
        {
            _coreVersionFunction = new CoreVersionFunction();
        }

        public ushort AttachConnection
        {
            get
            {
                return _coreVersion;
            }
            // Every set sends the version again, even when the value has not changed.
            set
            {
                this._coreVersion = value;
                _coreVersionFunction.SendVersion(_coreVersion, 0, "Up to date", false);
            }
        }

        #region Nested type: CoreVersionFunction

        private sealed class CoreVersionFunction : AssignerFunction
        {
            public CoreVersionFunction()
                : base("SyncCardCoreFirmwareVersionData", AssignerRegularity.PermanentlyEnabled, InputValidity.SignedInt,
                    OutputValidity.UnsignedInt, DisplayAs.Version, null, InputValidity.Custom,
                    OutputValidity.Announce, DisplayUnits.None, LedColourType.Red, true)
            {
            }

            public void SendVersion(ushort version, ushort build, string status,
                                    bool isCurrent)
            {
                // Zero counts as no value, so version 0 produces an empty string rather than "0";
                // version 12 gives "12", formatted with the invariant culture. The property always
                // passes build 0, so buildStr is empty on that path.
                string versionStr = version == 0
                                        ? string.Empty
                                        : version.ToString(CultureInfo.InvariantCulture);

                string buildStr = build == 0
                                      ? string.Empty
                                      : build.ToString(CultureInfo.InvariantCulture);

                // The device label shown depends on the product family option.
                string deviceServer = Options.Options.IsBroadcastFamily ? "TCM1 Core" : "Sync Card Core";
                
                var e = new VersionListValueEventArgs(new[] { new VersionData(deviceServer, versionStr, buildStr, status, isCurrent, 0, 0, 0) });

                SendToDisplays(e);

            }

            protected override void Input(ValueEventArgs e)
            {
            }


        }

        #endregion
    }
}
