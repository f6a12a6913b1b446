using System.Globalization;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace AudioEngine
{
    /// <summary>
    ///     Firmware versions for the external 151 card
    /// </summary>
    internal sealed class CommandInvoker : AssignerFunction
    {
        /// <summary>
        ///     Initializes a new instance of the CommandInvoker class
        /// </summary>
        /// <param name="configFile">Parent backplane</param>
        public CommandInvoker(SolutionEditor configFile)
            : base("External151CardVersionData",
                   AssignerRegularity.Input153FirmwareExport,
                   AssignerRegularityHelper.ToRegular(AssignerRegularity.Input153FirmwareExport, configFile.BlacklightPortIndex),
                   0,
                   DisplayAs.VersionButton,
                   null,
                   InputValidity.Blank)
        {
        }

        /// <summary>
        ///     Let the firmware loader know that the current version is no longer known
        /// </summary>
        internal void ExtractPluginAndTestStream()
        {
            // Version 0 makes FreeConfigAndTestStream send an empty version list, so the other
            // arguments here are never shown.
            this.FreeConfigAndTestStream(string.Empty, 0, 0, "Error: No current version", false);
        }

        /// <summary>
        ///     Trigger an event informing the system of the firmware version of the external card
        /// </summary>
        /// <param name="firmwareName">Firmware display name</param>
        /// <param name="currentVersion">Current firmware version</param>
        /// <param name="latestVersion">Latest firmware version available</param>
        /// <param name="updateStatus">Current update status</param>
        /// <param name="canUpdate">Whether an update can be started</param>
        public void FreeConfigAndTestStream(string firmwareName, uint currentVersion, uint latestVersion, string updateStatus, bool canUpdate)
        {
            // A latest version of 0 is shown as an empty string rather than "0".
            var e = latestVersion.ToString(CultureInfo.InvariantCulture);
            if (latestVersion == 0)
            {
                e = "";
            }

            VersionListValueEventArgs evt;
            var cv = currentVersion.ToString(CultureInfo.InvariantCulture);
            // Only a non-zero current version produces an entry; 0 sends an empty list, which
            // clears the card from the displays.
            if (currentVersion > 0)
            {
                evt = new VersionListValueEventArgs(new[] { new VersionData(firmwareName, cv, e, updateStatus, canUpdate, 0, 0, 0) });
            }
            else
            {
                evt = new VersionListValueEventArgs();
            }

            this.SendToDisplays(evt);
        }

        /// <summary>
        ///     Unused
        /// </summary>
        /// <param name="e">Dummy input</param>
        protected override void Input(ValueEventArgs e)
        {
        }
    }
}
