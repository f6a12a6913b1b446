/*
 * Holds a core firmware version number and, each time it is assigned, publishes it to displays as
 * one version-list entry through a nested assigner function. The nested provider is built once in
 * the constructor and reused for every publish. The setter stores the value first, then sends it
 * as the major version with minor version 0, the status "Up to date" and the flag off. Nothing
 * comes back from displays, because input is ignored.
 */
using System;
using System.Globalization;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace SyncCard
{
    internal class DeploymentInvokerMemoryResolver
    {
        private ushort coreVersion;

        private readonly FirmwareVersionProvider versionProvider;

        public DeploymentInvokerMemoryResolver()
        {
            versionProvider = new FirmwareVersionProvider();
        }

        public ushort LoadEditor
        {
            get { return coreVersion; }
            set
            {
                coreVersion = value;
                versionProvider.SendVersionData(coreVersion, 0, "Up to date", false);
            }
        }

        private sealed class FirmwareVersionProvider : AssignerFunction
        {
            public FirmwareVersionProvider() :
                base("SyncCardCoreFirmwareVersionData", AssignerRegularity.OncePerSystemProcess, 0, 0, DisplayAs.VersionList, null, InputValidity.InputsOnly, OutputValidity.OutputsOnly, DisplayUnits.NotApplicable, LedColourType.Ignore, true)
            {
            }

            public void SendVersionData(ushort majorVersion, ushort minorVersion, string status, Boolean flagged)
            {
                // A zero part is sent as an empty string rather than "0". For example, major 3 and
                // minor 0 give "3" and "", and since the setter always passes minor 0, the minor
                // field is always empty.
                var major = majorVersion == 0 ? string.Empty : majorVersion.ToString(CultureInfo.InvariantCulture);
                var minor = minorVersion == 0 ? string.Empty : minorVersion.ToString(CultureInfo.InvariantCulture);

                var versListData = new VersionListValueEventArgs(new[] {
                        new VersionData("Sync Card Core", major, minor, status, flagged, 0, 0, 0)
                    });

                SendToDisplays(versListData);
            }

            /// <summary>
            /// Values arriving from displays are ignored, so this function only sends.
            /// </summary>
            protected override void Input(ValueEventArgs e)
            {
            }
        }
    }
}
