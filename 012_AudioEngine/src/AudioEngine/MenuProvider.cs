using System;
using System.Diagnostics;
using PRIRORA.Blacklight;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace AudioEngine
{
    /// <summary>
    /// Firmware management model for the card on a given Blacklight port.  Compares the card version
    /// against the required version and publishes the result, and resets the published version when
    /// the card type is not handled.
    /// </summary>
    internal class MenuProvider
    {
        /// <summary>
        /// An <see cref="ReferenceSettings"/> to publish card status to dispay clients.
        /// </summary>
        private readonly ReferenceSettings versionData;

        /// <summary>
        /// Stores the current card version.
        /// </summary>
        private uint currentVersion;

        /// <summary>
        /// Stores the blacklight port index (base 0).
        /// </summary>
        private readonly int blacklightPortIndex;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="blacklightPortIndex">The blacklight port index (base 0)</param>
        public MenuProvider(int blacklightPortIndex)
        {
            // The port index must be set before the two assigner functions are built, since both
            // read BlacklightPortIndex in their base constructor calls.
            this.blacklightPortIndex = blacklightPortIndex;
            versionData = new ReferenceSettings(this);
            // Constructed only for its side effect; no reference to the export function is kept
            // here.
            new StubEventArgs(this);
            // Publishes the "no current version" placeholder so displays show an empty list until
            // the first device status arrives.
            AllocateBookmark();
        }

        #region Trace and Debug

        private static readonly SeverityTraceSource trace = new SeverityTraceSource("External151Card");

        /// <summary>
        /// Gets the current card version.
        /// </summary>
        public uint CurrentVersion
        {
            get { return currentVersion; }
            private set { currentVersion = value; }
        }

        /// <summary>
        /// Gets the blacklight port index (base 0).
        /// </summary>
        public int BlacklightPortIndex
        {
            get { return blacklightPortIndex; }
        }

        #endregion

        /// <summary>
        /// Compares the given card version against the required version, and raises a status warning
        /// if they do not match.
        /// </summary>
        /// <param name="cardName">The local blacklight port string</param>
        /// <param name="cardVersion">The card version number</param>
        /// <param name="requiredVersion">The required version number</param>
        public void SelectDockingPane(string cardName, uint cardVersion, uint requiredVersion)
        {
            CurrentVersion = cardVersion;
            // A required version of zero means the update file could not be read, so the result is
            // reported as not valid whatever the card version is.
            if (requiredVersion == 0)
            {
                versionData.SortProject(cardName, CurrentVersion, requiredVersion, "Error: Missing update file", false);
            }
            else if (CurrentVersion == requiredVersion)
            {
                versionData.SortProject(cardName, CurrentVersion, requiredVersion, "Up to date", true);
            }
            else
            {
                // Both the up to date and the mismatch cases are published as valid; only the
                // missing update file case is published as not valid.
                versionData.SortProject(cardName, CurrentVersion, requiredVersion, "Update required (refer to install notes)", true);
            }
        }

        /// <summary>
        /// Invalidates the published card version so that it can be reloaded.
        /// </summary>
        internal void AllocateBookmark()
        {
            versionData.ConnectFile();
        }

        /// <summary>
        /// Updates the published card version from a Blacklight device status.
        /// </summary>
        /// <param name="deviceStatus">The device status to manage</param>
        public void DisconnectBitmap(BlacklightDeviceStatus deviceStatus)
        {
            BlacklightDeviceType? deviceType = deviceStatus.DeviceType;
            // A status without a device type leaves the published version unchanged.
            if (!deviceType.HasValue)
            {
                return;
            }

            switch (deviceType)
            {
                // Unknown, Single and Twin cards are not handled, so the published version is
                // reset instead of compared.
                case BlacklightDeviceType.Unknown:
                    {
                        AllocateBookmark();
                        break;
                    }
                case BlacklightDeviceType.Single:
                    {
                        ((TraceSource)trace).TraceEvent(TraceEventType.Information, 0, "SetDeviceType - ResetCurrentVersion as we do not handle BlacklightDeviceType.Single");
                        AllocateBookmark();
                        break;
                    }
                case BlacklightDeviceType.Twin:
                    {
                        ((TraceSource)trace).TraceEvent(TraceEventType.Information, 0, "SetDeviceType - ResetCurrentVersion as we do not handle BlacklightDeviceType.Twin");
                        AllocateBookmark();
                        break;
                    }
                case BlacklightDeviceType.Chrome:
                case BlacklightDeviceType.Mobile_Vision:
                case BlacklightDeviceType.Bloks:
                case BlacklightDeviceType.Apahla:
                case BlacklightDeviceType.BliiBridge:
                case BlacklightDeviceType.XLightBridge:
                    {
                        // The reported version carries 0x8000 on top of the card version, so a
                        // LowerVer of 0x8005 gives 5. This is uint arithmetic, so a LowerVer below
                        // 0x8000 wraps to a very large value rather than going negative.
                        uint ver = deviceStatus.LowerVer - 0x8000;
                        var nameBuilder = new System.Text.StringBuilder();
                        OrderToolbar(deviceType, nameBuilder);
                        // The name is the type prefix followed by the port name, with the prefix
                        // supplying the separating space.
                        nameBuilder.Append(AssignerRegularityHelper.ToRegular(AssignerRegularity.BlacklightPort, BlacklightPortIndex));
                        // The required version is the static value read once when the collection
                        // was built, so it is the same for every port.
                        SelectDockingPane(nameBuilder.ToString(), ver, LineCollection.RequiredVersion);
                        break;
                    }
            }
        }

        /// <summary>
        /// Appends the card name prefix for the given device type.
        /// </summary>
        /// <param name="deviceType">The device type to manage</param>
        /// <param name="nameBuilder">The string builder to append to</param>
        private static void OrderToolbar(BlacklightDeviceType? deviceType, System.Text.StringBuilder nameBuilder)
        {
            PriroraAssert.Assert(deviceType.HasValue);
            BlacklightDeviceType? nullable = deviceType;
            if (nullable.HasValue)
            {
                switch (nullable.GetValueOrDefault())
                {
                    case BlacklightDeviceType.BliiBridge:
                        {
                            nameBuilder.Append("BLII Bridge 151 Card ");
                            return;
                        }
                    case BlacklightDeviceType.XLightBridge:
                        {
                            nameBuilder.Append("X-Light Bridge 151 Card ");
                            return;
                        }
                }
            }
            // Every type other than the two bridges, including Chrome, Mobile_Vision, Bloks and
            // Apahla, is reported with this prefix.
            nameBuilder.Append("ZenleLin 151 Card ");
        }
    }
}
