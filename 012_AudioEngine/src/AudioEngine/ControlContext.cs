namespace AudioEngine
{
    using System.Globalization;
    using PRIRORA.Assigner;
    using PRIRORA.AssignerLib;
    using PRIRORA.AudioEngineLib;
    using PRIRORA.NetworkTypes;


    /// <summary>
    /// A container for the setup assigner function
    /// </summary>
    internal sealed class ControlContext : AssignerFunction
    {
        /// <summary>
        /// Initializes a new instance of the ControlContext class.
        /// </summary>
        /// <param name="service">The network service of the card.</param>
        public ControlContext(NetworkService service)
            : base(
                "External051CardVersionData",
                AssignerRegularity.RegularlyPerCard,
                AssignerRegularityHelper.ToRegular(AssignerRegularity.RegularlyPerCard, service.BlacklightPortIndex),
                (int)service.CardIndex,
                DisplayAs.VersionAssigner)
        {
        }

        /// <summary>
        /// clears version data.
        /// </summary>
        public void ConnectSymbolAndClearCommand()
        {
            // Passing version 0 makes the update send an empty version list, so the status text
            // here never reaches the displays.
            CloneTeltanexAndClearCommand("", 0, 0, "Error: No current version", false);
        }

        /// <summary>
        /// Updates version data.
        /// </summary>
        public void CloneTeltanexAndClearCommand(string name, uint version, uint newVersion, string status, bool isMismatch)
        {
            // Version numbers are formatted with the invariant culture so the displayed text does
            // not change with the machine's locale.
            var stringNewVersion = (newVersion).ToString(CultureInfo.InvariantCulture);
            if (newVersion == 0)
            { /* XML behaves differently if the field is left empty rather than unused */
                stringNewVersion = "";
            }

            VersionListValueEventArgs valueChanged;
            var currentVersion = (version).ToString(CultureInfo.InvariantCulture);
            // A version of zero means no version is known, and displays then get an empty list
            // instead of a row.
            if (version > 0)
            {
                var vd = new VersionData(name, currentVersion, stringNewVersion, status, isMismatch);
                valueChanged = new VersionListValueEventArgs(new[] { vd });
            }
            else
            {
                valueChanged = new VersionListValueEventArgs();
            }

            // Both branches end here, so the displays get an update even when the version is
            // cleared.
            SendToDisplays(valueChanged);
        } // func Update

        /// <summary>
        /// Input is ignored because this function only pushes version data out to displays.
        /// </summary>
        protected override void Input(ValueEventArgs e)
        {
        } // func Input
    }
}
