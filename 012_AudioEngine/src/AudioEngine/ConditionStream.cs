using System.Globalization;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

/*
    External 051 card firmware update: card version popup area
 */

namespace AudioEngine
{
    /// <summary>
    /// Define assignable contents/function/region.
    ///
    /// Give users a readout of the firmware version on our 051 cards.
    /// </summary>
    internal sealed class ConditionStream : AssignerFunction
    {
        /// <summary>
        /// Constructor for ConditionStream.
        /// </summary>
        /// <param name="owner">Owner GroupTree.</param>
        public ConditionStream(GroupTree owner)
            : base("External051CardVersionData",
                  AssignerRegularity.Firmware,
                  AssignerRegularityHelper.ToRegular(AssignerRegularity.Firmware, owner.BlacklightPortIndex),
                  (int)owner.CardIndex,
                  DisplayAs.VersionListPopup,
                  null,
                  InputValidity.Never,
                  OutputValidity.Always,
                  DisplayUnits.None,
                  LedColourType.None,
                  resetOnNoInitReg: true)
        {
        }

        #region initialisation methods

        /// <summary>
        /// Set up startup status via a default (empty display).
        /// </summary>
        public void ExtractPluginAndTestStream()
        {
            // A current version of 0 produces an empty version list, so only a blank display is
            // sent.
            FreeConfigAndTestStream("", 0, 0, "Error: No current version", false);
        }

        #endregion

        /// <summary>
        /// Send an update message on the version area.
        /// </summary>
        /// <param name="name">Card name.</param>
        /// <param name="currentVersion">Current numeric version (0 means show no version line).</param>
        /// <param name="newVersion">New numeric version (0 means don't display it).</param>
        /// <param name="text">Text area e.g. "Up to date".</param>
        /// <param name="updateAvailable">Enable button.</param>
        public void FreeConfigAndTestStream(string name, uint currentVersion, uint newVersion, string text, bool updateAvailable)
        {
            string newVersionText = newVersion.ToString(CultureInfo.InvariantCulture);
            // 0 means "no target version", and it is shown as blank rather than "0".
            if (newVersion == 0)
            {
                newVersionText = "";
            }
            VersionListValueEventArgs packedData;
            string currentVersionText = currentVersion.ToString(CultureInfo.InvariantCulture);
            // A card reporting version 0 produces an empty list, which hides the name, the text
            // and the button.
            if (currentVersion > 0)
            {
                VersionData[] version = new VersionData[1];
                version[0] = new VersionData(name, currentVersionText, newVersionText, text, updateAvailable, 0, 0, 0);
                packedData = new VersionListValueEventArgs(version);
            }
            else
            {
                packedData = new VersionListValueEventArgs();
            }
            SendToDisplays(packedData);
        }

        // Inherit AssignableFunction.
        protected override void Input(ValueEventArgs e) { }
    }
}
