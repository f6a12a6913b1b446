using System.Globalization;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace AudioEngine
{
    /// <summary>
    /// Publishes local reference card version data.  This is the local card version, if available, the local required
    /// version (from the install file) and whether the local card version matches the local required version.
    /// </summary>
    internal sealed class ReferenceSettings : AssignerFunction
    {
        /// <summary>
        /// Publishes the version list shown for one port.
        /// </summary>
        public ReferenceSettings(MenuProvider cardModel) :
            base("External151CardVersionData", AssignerRegularity.BlacklightPort, AssignerRegularityHelper.ToRegular(AssignerRegularity.BlacklightPort,
                cardModel.BlacklightPortIndex), 0, DisplayAs.VersionList, null, InputValidity.None, OutputValidity.ValidOrNull, DisplayUnits.None, LedColourType.Green, true)
        {
        }

        internal void ConnectFile()
        {
            // Card version zero makes SortProject send an empty list, so the name and status given
            // here are never shown.
            SortProject("", 0, 0, "Error: No current version", false);
        }

        public void SortProject(string cardName, uint cardVersion, uint requiredVersion, string status, bool isValid)
        {
            var requiredStr = requiredVersion.ToString(CultureInfo.InvariantCulture);
            if (requiredVersion == 0)
            {
                requiredStr = "";       // don't show zero required if failed to get it
            }
            VersionListValueEventArgs versionList;
            var versionStr = cardVersion.ToString(CultureInfo.InvariantCulture);
            // A card version of zero means no card version is known, so an empty list is sent and
            // the row is cleared.
            if (cardVersion > 0)
            {
                versionList = new VersionListValueEventArgs(new[] { new VersionData(cardName, versionStr, requiredStr, status, isValid, 0, 0, 0) });
            }
            else
            {
                versionList = new VersionListValueEventArgs();
            }
            SendToDisplays(versionList);
        }

        /// <summary>
        /// Handles an input event.
        /// </summary>
        /// <param name="e">The event</param>
        protected override void Input(ValueEventArgs e)
        {
        }
    }
}
