/*
 * Publishes one external card's firmware version to the displays as a version list, for the card
 * described by the ActionEventArgs passed in. Callers push data through RegisterConnection, which
 * turns the numbers into invariant-culture strings and sends either a one-entry list or an empty
 * list. OpenBitmap is a shortcut that takes the empty path. Incoming values are ignored, so data
 * only flows outward.
 */
namespace AudioEngine
{
    using System.Globalization;
    using PRIRORA.AudioEngineLib;
    using PRIRORA.AssignerLib;
    using PRIRORA.NetworkTypes;

    /// <summary>
    /// Assigner function publishing the external 051 card firmware version data
    /// </summary>
    internal sealed class ControlLayout : AssignerFunction
    {
        /// <summary>
        /// The regular is derived from the card's Blacklight port index, and the function index is
        /// the card index cast to int.
        /// </summary>
        public ControlLayout(ActionEventArgs card)
            : base(
                "External051CardVersionData",
                AssignerRegularity.External,
                AssignerRegularityHelper.ToRegular(AssignerRegularity.External, card.BlacklightPortIndex),
                (int)card.CardIndex,
                DisplayAs.VersionList,
                null,
                InputValidity.AVB,
                OutputValidity.PatchPoints,
                DisplayUnits.secs,
                LedColourType.NoLed,
                true)
        {
        }

        public void OpenBitmap()
        {
            // With current 0 this takes the empty-list branch of RegisterConnection, so the
            // displays get an empty list and the name and status given here are not sent.
            this.RegisterConnection("", 0, 0, "Error: No current version", false);
        }

        public void RegisterConnection(string cardName, uint current, uint required, string status, bool updateRequired)
        {
            var requiredVersion = required.ToString(CultureInfo.InvariantCulture);
            // A required version of 0 is shown as a blank field rather than "0". For example,
            // required 0 with current 7 sends "7" and "".
            if (required == 0) requiredVersion = "";

            VersionListValueEventArgs args;
            var currentVersion = current.ToString(CultureInfo.InvariantCulture);

            // display the version
            if (current > 0)
            {
                // Only a non-zero current version produces an entry; current 0 sends an empty list
                // instead.
                args = new VersionListValueEventArgs(new[] { new VersionData(cardName, currentVersion, requiredVersion, status, updateRequired, 0, 0, 0) });
            }
            else
            {
                args = new VersionListValueEventArgs();
            }

            this.SendToDisplays(args);
        }

        /// <summary>
        /// Incoming value events are ignored.
        /// </summary>
        /// <param name="e">The event args</param>
        protected override void Input(ValueEventArgs e)
        {
        }
    }
}
