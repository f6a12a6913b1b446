/*
 * Publishes one external 051 card's version data to displays as a version list, on the regular
 * derived from the card's port and at the card's index; it takes no input.
 */
using System.Globalization;
using PRIRORA.AssignerLib;
using PRIRORA.AudioEngineLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace AudioEngine
{
    /// <summary>
    /// Publishes the version of an external 051 card
    /// </summary>
    internal sealed class FormStack : AssignerFunction
    {

        /// <summary>
        /// Initializes a new instance of the <see cref="FormStack" /> class.
        /// </summary>
        /// <param name="card">The tag to identify the card.</param>
        public FormStack(AssemblyAttribute card)
            : base("External051CardVersionData", AssignerRegularity.external, AssignerRegularityHelper.ToRegular(AssignerRegularity.external, card.BlacklightPortIndex), (int)card.CardIndex, DisplayAs.DspVersionData, null, InputValidity.none, OutputValidity.required, DisplayUnits.Raw, LedColourType.red, ignoreFirstState: true)
        {
        }

        /// <summary>
        /// Passes a current version of zero, so ExitResource sends an empty version list and the
        /// name and status given here are not included.
        /// </summary>
        public void ResolveDatabase()
        {
            ExitResource("", 0u, 0u, "Error: No current version", markForUpdate: false);
        }

        /// <summary>
        /// Builds one VersionData entry with the action label Update. A required version of zero
        /// shows as empty text, and a current version of zero sends an empty list instead of an
        /// entry. For example, current 5 with required 7 sends '5' and '7', and current 5 with
        /// required 0 sends '5' and ''.
        /// </summary>
        public void ExitResource(string name, uint currentVersion, uint requiredVersion, string status, bool markForUpdate)
        {
            string text = requiredVersion.ToString(CultureInfo.InvariantCulture);
            if (requiredVersion == 0)
            {
                text = string.Empty;
            }
            VersionListValueEventArgs value;
            string text2 = currentVersion.ToString(CultureInfo.InvariantCulture);
            value = ((currentVersion <= 0) ? new VersionListValueEventArgs() : new VersionListValueEventArgs(new VersionData[] { new VersionData(name, text2, text, status, markForUpdate, "Update", 0, 0, 0) }));
            SendToDisplays(value);
        }

        protected override void Input(ValueEventArgs e)
        {
        }
    }
}
