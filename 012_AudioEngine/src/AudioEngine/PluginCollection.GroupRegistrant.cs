/*
 * Provides the display label that shows a DSP 020 card's current and required firmware versions, a
 * status text and whether updating is allowed. SendVersion builds one VersionData entry from the
 * owner's name and hardware variant and sends it to displays. The label takes no input, so Input
 * does nothing.
 */
using System;

using AudioEngine;
using PRIRORA.NetworkTypes;
using PRIRORA.AssignerLib;
using PRIRORA.UtilsLib;

namespace AudioEngine
{
    sealed partial class PluginCollection
    {
        private sealed class VersionDataFunction : AssignerFunction
        {
            private readonly PluginCollection firmwareUpdater;

            public VersionDataFunction(string namePrefix, PluginCollection updater)
                : base(namePrefix + "Dsp020CardVersionData", AssignerRegularity.FrequentExecutionAllowed, 0, 0,
                DisplayAs.Label, null,
                InputValidity.None, OutputValidity.ToDisplays, DisplayUnits.NoConversion, LedColourType.None, true)
            {
                firmwareUpdater = updater;
            }

            private PluginCollection FirmwareUpdater { get { return firmwareUpdater; } }

            /// <summary>
            /// The entry name is built when this is called, so the owner's HardwareVariant must
            /// already be set. For a display name "DSP1" the name reads "DSP1", then the variant's
            /// description, then "Card".
            /// </summary>
            public void SendVersion(String currentVersion, String requiredVersion, String status, Boolean updateEnabled)
            {
                var ValueEventArgs = new VersionListValueEventArgs(new[] { new VersionData(
                    FirmwareUpdater.DspDisplayName
                    + " " + FirmwareUpdater.HardwareVariant.ToDescription() + " Card", currentVersion, requiredVersion, status, updateEnabled, "Update") });
                SendToDisplays(ValueEventArgs);
            }

            /// <summary>
            /// InputValidity.None in the constructor means this label expects no input, so the
            /// method is left empty.
            /// </summary>
            protected override void Input(ValueEventArgs e) { }
        }
    }
}
