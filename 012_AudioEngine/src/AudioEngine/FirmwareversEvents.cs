using System.Globalization;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace AudioEngine
{
    /// <summary>
    /// Sends DSP firmware version information to Blacklight, where it is displayed on the D151 Crash Screen.
    /// </summary>
    /// The <see cref="ValueEventArgs"/> returned by this class is <see cref="VersionListValueEventArgs"/> containing a single-element array of <see cref="VersionData"/>.
    internal sealed class FunctionContext : AssignerFunction
    {
        /// <summary>
        /// The constructor registers against the site's Blacklight port with no input validity, so
        /// values only arrive through the public method below.
        /// </summary>
        public FunctionContext(AssemblySite site)
            : base("External151CardVersionData", AssignerRegularity.none,
                   AssignerRegularityHelper.ToRegular(AssignerRegularity.none,
                                                      site.BlacklightPortIndex),
                   0, DisplayAs.external151CardVersioning, null,
                   InputValidity.none, OutputValidity.permanent,
                   DisplayUnits.none, 0, true)
        {
        }

        #region Public methods

        internal void RebuildPackageAndDisconnectNetwork()
        {
            // Version 0 sends an empty list, which clears the display. The error text is never
            // shown.
            ConnectStubAndDisconnectNetwork("", 0, 0, "Error: No current version", false);
        }

        public void ConnectStubAndDisconnectNetwork(string model,
                                                    uint version,
                                                    uint checksum,
                                                    string text,
                                                    bool flag)
        {
            // Optionally, this widget can show the checksum of the currently running firmware image.
            var checksumText = checksum.ToString(CultureInfo.InvariantCulture);
            // A zero checksum is treated as "not available" and sent as blank text.
            if (checksum == 0)
            {
                checksumText = "";
            }

            VersionListValueEventArgs args;
            // This widget may show multiple models, though in practice we currently use a single instance to show the D151, DSP and DanteSoft firmware versions.
            var versionText = version.ToString(CultureInfo.InvariantCulture);
            // Version 0 means no firmware is known. The model, checksum, text and flag are then
            // dropped and an empty list is sent.
            if (version > 0)
            {
                args = new VersionListValueEventArgs(new[]
                {
                    // The remaining data fields are unused by this product type.
                    new VersionData(model, versionText, checksumText, text, flag, 0, 0, 0)
                });
            }
            else
            {
                args = new VersionListValueEventArgs();
            }
            SendToDisplays(args);
        }
        #endregion

        #region AssignerFunction overloaded methods

        protected override void Input(ValueEventArgs e)
        {
            // No implementation, firmware versions are sent here by connecting assigner
        }

        #endregion
    }
}
