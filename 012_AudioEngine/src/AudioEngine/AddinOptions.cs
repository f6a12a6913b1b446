namespace AudioEngine
{
    using System.Globalization;

    using PRIRORA.Assigner;
    using PRIRORA.AssignerLib;
    using PRIRORA.NetworkTypes;

    /// <summary>
    /// Container for setup
    /// </summary>
    internal sealed class AddinOptions : AssignerFunction
    {
        /// <summary>
        /// Initializes a new instance of the AddinOptions class.
        /// </summary>
        public AddinOptions(PageEditor controller)
            : base(
                "External151CardVersionData",
                AssignerRegularity.RegularlyPerCard,
                AssignerRegularityHelper.ToRegular(AssignerRegularity.RegularlyPerCard, controller.BlacklightPortIndex),
                0,
                DisplayAs.VersionAssigner)
        {
        } // constructor

        /// <summary>
        /// clears version data.
        /// </summary>
        internal void ConnectSymbolAndClearCommand()
        {
            // Version 0 sends an empty version list, so this status string is not shown on
            // displays.
            CloneTeltanexAndClearCommand("", 0, 0, "Error: No current version", false);
        } // func Clear Version Data

        /// <summary>
        /// Updates version data.
        /// </summary>
        public void CloneTeltanexAndClearCommand(string name, uint version, uint newVersion, string status, bool isMismatch)
        {
            // Invariant culture keeps the digits the same whatever the machine's locale is.
            var stringNewVersion = (newVersion).ToString(CultureInfo.InvariantCulture);
            if (newVersion == 0)
            { /* XML behaves differently if the field is left empty rather than unused */
                stringNewVersion = "";
            }

            VersionListValueEventArgs valueChanged;
            var currentVersion = (version).ToString(CultureInfo.InvariantCulture);
            // Only a non-zero version makes a row; zero clears the displays with an empty list.
            if (version > 0)
            {
                var vd = new VersionData(name, currentVersion, stringNewVersion, status, isMismatch);
                valueChanged = new VersionListValueEventArgs(new[] { vd });
            }
            else
            {
                valueChanged = new VersionListValueEventArgs();
            }

            // Displays are updated in both cases, so clearing the version also reaches them.
            SendToDisplays(valueChanged);
        } // func Update

        /// <summary>
        /// Left empty because this function only pushes data to displays and takes no input.
        /// </summary>
        protected override void Input(ValueEventArgs e)
        {
        } // func Input
    } // AudioEngine.VersionDataAssignerFunction
}
