/*
 * Publishes one external 151 card's version data to displays as a version list, at function index
 * 0 on the regular derived from the card's Blacklight port; it takes no input.
 */
using System.Globalization;
using PRIRORA.AssignerLib;
using PRIRORA.AudioEngineLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace AudioEngine
{
    /// <summary>
    /// Publishes version of the 151 card.
    /// </summary>
    internal sealed class ProcessSite : AssignerFunction
    {
        public ProcessSite(PluginAttribute card)
            : base("External151CardVersionData", AssignerRegularity.external, AssignerRegularityHelper.ToRegular(AssignerRegularity.external, card.BlacklightPortIndex), 0, DisplayAs.DspVersionData, null, InputValidity.none, OutputValidity.required, DisplayUnits.Raw, LedColourType.red, ignoreFirstState: true)
        {
        }

        internal void ResolveDatabase()
        {
            // A current version of zero makes ExitResource send an empty list.
            ExitResource("", 0u, 0u, "Error: No current version", markForUpdate: false);
        }

        /// <summary>
        /// Sends one entry labelled Export and shows a required version of zero as empty text; a
        /// current version of zero sends an empty list instead. For example, current 4 with
        /// required 4 sends '4' and '4'.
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
            value = ((currentVersion <= 0) ? new VersionListValueEventArgs() : new VersionListValueEventArgs(new VersionData[] { new VersionData(name, text2, text, status, markForUpdate, "Export", 0, 0, 0) }));
            SendToDisplays(value);
        }

        protected override void Input(ValueEventArgs e)
        {
        }
    }
}
