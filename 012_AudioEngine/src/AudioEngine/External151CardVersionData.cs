/*
 * Version-list display function for one external 151 card, on the External151 channel of the
 * card's port; it only sends data and ignores input.
 */
using System.Globalization;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;

namespace AudioEngine
{
    internal sealed class External151CardVersionData : AssignerFunction
    {
        public External151CardVersionData(External151Card card) :
            base("External151CardVersionData", AssignerRegularity.External151,
                  AssignerRegularity.External151.ToRegular(card.BlacklightPortIndex), 0,
                  DisplayAs.VersionList, null, InputValidity.None,
                  OutputValidity.Always, DisplayUnits.None, LedColourType.None)
        {
        }

        internal void ClearVersion()
        {
            SendVersionData("", 0, 0, "Error: No current version", false);
        }

        /// <summary>
        /// A required version of 0 is shown as a blank, and a current version of 0 sends an empty
        /// list, so ClearVersion always empties the display. Otherwise one entry is sent with an
        /// "Export" action, enabled by canAct. Numbers are formatted with the invariant culture, so
        /// 1234 stays "1234".
        /// </summary>
        public void SendVersionData(string name, uint current, uint required, string status, bool canAct)
        {
            // Format versions.
            string requiredVersion = required.ToString(CultureInfo.InvariantCulture);
            if (required == 0)
            {
                requiredVersion = "";
            }

            VersionListValueEventArgs data;
            string currentVersion = current.ToString(CultureInfo.InvariantCulture);
            if (current > 0)
            {
                data = new VersionListValueEventArgs(
                    new[]
                    {
                        new VersionData(name, currentVersion, requiredVersion, status, canAct, "Export")
                    });
            }
            else
            {
                data = new VersionListValueEventArgs();
            }

            SendToDisplays(data);
        }

        protected override void Input(ValueEventArgs e)
        {
            //unused function
        }
    }
}
