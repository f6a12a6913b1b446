/*
 * Publishes the version row for one 051 card slot to displays. It is registered under the card's
 * port and card index and takes no user input. It sends either a single VersionData row built from
 * the given name, versions, status and update flag, or an empty list when no current version is
 * known.
 */
using System.Globalization;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.SignalEvent;
using PRIRORA.AssignerLib;

namespace AudioEngine
{
    internal sealed class AssistantLoader : AssignerFunction
    {
        public AssistantLoader(ContextEditor card) : base(SignalIdType.External051CardVersionData.ToString(), AssignerRegularity.External051CardFirmware, AssignerRegularityHelper.ToRegular(AssignerRegularity.External051CardFirmware, card.BlacklightPortIndex), (int)card.CardIndex, DisplayAs.VersionList, null, InputValidity.None, OutputValidity.SIEng, DisplayUnits.None, LedColourType.Internal, true)
        {
        }

        public void ResolveActivator()
        {
            AllocateSymbol("", 0, 0, "Error: No current version", false);
        }

        public void AllocateSymbol(string name, uint currentVersion, uint requiredVersion, string status, bool updateEnabled)
        {
            string requiredVersionString = requiredVersion.ToString(CultureInfo.InvariantCulture);
            // A required version of 0 is shown as a blank rather than as "0".
            if (requiredVersion == 0)
            {
                requiredVersionString = "";
            }

            VersionListValueEventArgs args;
            string currentVersionString = currentVersion.ToString(CultureInfo.InvariantCulture);
            // A current version of 0 sends an empty list, so the name, status and flag are not
            // shown; ResolveActivator passes 0 and therefore always clears the row.
            if (currentVersion > 0)
            {
                args = new VersionListValueEventArgs(new VersionData[] { new VersionData(name, currentVersionString, requiredVersionString, status, updateEnabled, "Update") });
            }
            else
            {
                args = new VersionListValueEventArgs();
            }

            SendToDisplays(args);
        }

        protected override void Input(ValueEventArgs e)
        {
            // This is not a user parameter.
        }

    }
}
