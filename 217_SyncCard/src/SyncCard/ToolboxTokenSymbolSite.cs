using System.Globalization;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace SyncCard
{
    /// <summary>
    /// This class holds the product's firmware version information within Tempest.
    /// </summary>
    internal class ToolboxTokenSymbolSite
    {
        /// <summary>
        /// In this class/region, the firmware version number, build number etc are stored.
        /// </summary>
        ushort activeSession;

        /// <summary>
        /// This class holds the product's firmware version information within Tempest.
        /// </summary>
        readonly ResourceStackSymbolSite parentLock;


        /// <summary>
        /// Default ctr.
        /// </summary>
        public ToolboxTokenSymbolSite()
        {
            // The display function is created once here and reused for every version update, so
            // all reports go through the same registered "SyncCardCoreFirmwareVersionData"
            // function.
            parentLock = new ResourceStackSymbolSite();
        }


        /// <summary>
        /// Property for the firmware version out number.
        /// </summary>
        public ushort ChangeMemory
        {
            get
            {
                return activeSession;
            }

            set
            {
                // The field is stored before the send so the getter returns the value that was
                // last reported.
                activeSession = value;
                // The build number is always sent as 0, so the build column is shown empty. The
                // status text is fixed at "Up to date", and the loader flag is fixed at false.
                parentLock.CopyCommand(activeSession, 0, "Up to date", false);
            }
        }

        /// <summary>
        /// This class sends the firmware version to Tempest.
        /// </summary>
        sealed class ResourceStackSymbolSite : AssignerFunction
        {

            /// <summary>
            /// Constructor.
            /// </summary>
            public ResourceStackSymbolSite() : base(
                "SyncCardCoreFirmwareVersionData",
                AssignerRegularity.Regularity3,
                0, 0,
                DisplayAs.VersionList,
                null,
                InputValidity.DigitalOrNoneOrError,
                OutputValidity.DigitalOrNoneOrError,
                DisplayUnits.None,
                LedColourType.None,
                true)
            {
            }

            /// <summary>
            /// Public method to send the firmware version number data to the displays.
            /// </summary>
            /// <param name="activeSession">The firmware version number as sent from Sync Card.</param>
            /// <param name="parentLock">The build number as sent from Sync Card.</param>
            /// <param name="optionsCache">Whether the Sync card Core is up to date or needs updating.</param>
            /// <param name="managerCollection">Whether the Regular Core is running or the loader</param>
            public void CopyCommand(ushort activeSession, ushort parentLock, string optionsCache, bool managerCollection)
            {
                // A zero version is shown as an empty string rather than "0". For example, 0 gives
                // "" and 312 gives "312". The invariant culture keeps the digits free of any
                // locale formatting.
                string majorString = (activeSession == 0) ? string.Empty : activeSession.ToString(CultureInfo.InvariantCulture);
                string buildString = (parentLock == 0) ? string.Empty : parentLock.ToString(CultureInfo.InvariantCulture);
                // The name shown on the displays depends on the product family, so the same card
                // reports as "TCM1 Core" on broadcast builds.
                string cardTypeAndFirmwareName = (Options.Options.IsBroadcastFamily) ? "TCM1 Core" : "Sync Card Core";

                // Add the version item to the TCM1 firmware version list.
                VersionListValueEventArgs coreFirmwareVersionList = new VersionListValueEventArgs(new[]
                {
                    new VersionData(cardTypeAndFirmwareName, majorString, buildString, optionsCache, managerCollection, "Update")
                });

                // Only one VersionData entry is sent, so each call replaces the whole list with a
                // single item rather than adding to it.
                SendToDisplays(coreFirmwareVersionList);
            }


            /// <summary>
            /// Override of the base class Input function; we don't expect to have anything to do here.
            /// </summary>
            /// <param name="e"></param>
            protected override void Input(ValueEventArgs e)
            {
            }
        }
    }
}
