namespace AudioEngine
{
    using System.Globalization;

    using PRIRORA.AssignerLib;
    using PRIRORA.NetworkTypes;

    /// <summary>
    /// A function to control external 051 card information in the client.
    /// </summary>
    internal sealed class AssistantAttribute : AssignerFunction
    {
        /// <summary>
        /// Initializes a new instance of the AssistantAttribute class.
        /// </summary>
        /// <param name="external051Card">BL2 info class for card we are displaying info for.</param>
        public AssistantAttribute(TemplateDesigner external051Card)
            : base(
                "External051CardVersionData",
                AssignerRegularity.External051CardFirmwareUpdater,
                AssignerRegularityHelper.ToRegular(
                    AssignerRegularity.External051CardFirmwareUpdater,
                    external051Card.BlacklightPortIndex),
                (int)external051Card.CardIndex,
                DisplayAs.LabelVersionList,
                null,
                InputValidity.NotWritable,
                OutputValidity.ValidIfNoSlavesSync,
                DisplayUnits.NotADisplay,
                LedColourType.OnOff,
                true)
        {
        }

        /// <summary>
        /// For cards not installed.
        /// </summary>
        public void ShowPackage()
        {
            this.ShowTeltanex(string.Empty, 0, 0, "Error: No current version", false);
        }

        /// <summary>
        /// Send updated version numbers to to client.
        /// </summary>
        /// <param name="dspVersionName">Dsp name for display</param>
        /// <param name="currentVersion">Version currently installed.</param>
        /// <param name="requiredVersion">Version in update.</param>
        /// <param name="message">Update status message.</param>
        /// <param name="displayUpdateButton">True uf update button should be shown, false otherwise.</param>
        public void ShowTeltanex(string dspVersionName, uint currentVersion, uint requiredVersion, string message, bool displayUpdateButton)
        {
            string requiredVersionStr = requiredVersion.ToString(CultureInfo.InvariantCulture);
            if (requiredVersion == 0)
            {
                requiredVersionStr = string.Empty;
            }

            VersionListValueEventArgs versionListValueEventArgs;

            if (currentVersion > 0)
            {
                string currentVersionStr = currentVersion.ToString(CultureInfo.InvariantCulture);
                versionListValueEventArgs =
                    new VersionListValueEventArgs(
                        new[]
                            {
                                new VersionData(
                                    dspVersionName,
                                    currentVersionStr,
                                    requiredVersionStr,
                                    message,
                                    displayUpdateButton,
                                    "Update",
                                    0,
                                    0,
                                    0,
                                    null)
                            });
            }
            else
            {
                // Show no versions.
                versionListValueEventArgs = new VersionListValueEventArgs();
            }

            this.SendToDisplays(versionListValueEventArgs);
        }

        /// <summary>
        /// We don't allow input to the assigner from client.
        /// </summary>
        /// <param name="e">Value data not used.</param>
        protected override void Input(ValueEventArgs e)
        {
        }
    }
}
