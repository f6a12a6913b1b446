/*
 * Builds VersionData rows for 023, 053 and 041 cards. Each public method composes a display name,
 * connector and card index from the VersionedComponentInfo. BuildVersionData then compares the
 * catalogue's required version with the card's current version to choose the status text and
 * whether the row's action is enabled.
 */
using System.Globalization;
using PRIRORA.AudioEngineLib.IO;
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen.Platform.IO;

namespace AudioEngine
{
    /// <summary>
    ///   A class for building VersionData representations of a given DSP or a given card
    ///   within a DSP.
    /// </summary>
    internal class EditorList : IBuildsFirmwareVersionData
    {
        private readonly RequiredVersionsCatalogue versionsCatalogue;

        /// <summary>
        ///   The Constructor.
        /// </summary>
        /// <param name="catalogue">The version catalogue to be used.</param>
        public EditorList(RequiredVersionsCatalogue catalogue)
        {
            this.versionsCatalogue = catalogue;
        }

        private RequiredVersionsCatalogue RequiredVersionsCatalogue
        {
            get { return versionsCatalogue; }
        }

        #region IBuildsFirmwareVersionData Members

        /// <summary>
        ///   Builds VersionData for the specified 023 card.
        /// </summary>
        /// <param name="cardNum">The card number (0,3).</param>
        public VersionData Get023VersionData(VersionedComponentInfo info, int cardNum)
        {
            // A local card is named by its connector, gets that connector plus 31 and keeps index
            // 1, ignoring cardNum. A remote card is named cardNum + 1 and gets index 1 + cardNum.
            // For example, a remote card with cardNum 2 gives "... 023 Card 3" and index 3, while
            // a local card on connector 4 gives "... 023 Card 4", connector 35 and index 1.
            var o = info.DeviceName + " 023 Card ";
            var l = 1;
            var c = info.Connector;
            if (info.IsLocal)
            {
                o += c;
                c += 31;
            }
            else
            {
                o += (cardNum + 1);
                l += cardNum;
            }
            return BuildVersionData(o, info.IsLocal ? VersionedComponent.LocalCard023 : VersionedComponent.Card023,
                                    info.CurrentVersion, info.IsLocal, c,
                                    info.DaisyChainIndex, l);
        }

        /// <summary>
        ///   Builds VersionData for the specified 053 card.
        /// </summary>
        /// <param name="cardNum">The card number (0,3).</param>
        public VersionData Get053VersionData(VersionedComponentInfo info, int cardNum)
        {
            var n = info.DeviceName + " 053 Card " + (cardNum + 1);
            // Indexes start at 3, so cardNum 0 gives index 3 and the name "... 053 Card 1".
            var l = 3 + cardNum;
            return BuildVersionData(n, VersionedComponent.Card053, info.CurrentVersion, false, info.Connector,
                                    info.DaisyChainIndex, l);
        }

        #endregion

        public VersionData Get041VersionData(VersionedComponentInfo info)
        {
            var n = info.DeviceName + " 041 Card";
            // Uses the default card index of 0.
            return BuildVersionData(n, VersionedComponent.Card041, info.CurrentVersion, false, info.Connector,
                                    info.DaisyChainIndex);
        }

        /// <summary>
        /// Zero means unknown for either version, and the checks run in order. A required version
        /// of 0 returns with both version strings empty. A current version of 0 returns with only
        /// the required string filled. Equal versions report up to date. Only a known mismatch,
        /// such as current 10 against required 12, enables the action.
        /// </summary>
        private VersionData BuildVersionData(string name, VersionedComponent component, int currentVersion, bool isLocal,
                                             int connector, int daisyChainIndex,
                                             int cardIndex = 0)
        {
            var c = string.Empty;
            var r = string.Empty;
            var reqVer = RequiredVersionsCatalogue.GetRequiredVersion(component);
            if (reqVer == 0)
                return new VersionData(name, c, r, "Error: Missing update file", false, "Update",
                                       connector, daisyChainIndex, cardIndex);
            r = reqVer.ToString(CultureInfo.InvariantCulture);

            if (currentVersion == 0)
                return new VersionData(name, c, r, "Error: No current version", false, "Update",
                                       connector, daisyChainIndex, cardIndex);
            c = currentVersion.ToString(CultureInfo.InvariantCulture);

            if (currentVersion == reqVer)
                return new VersionData(name, c, r, "Up to date", false, "Update", connector,
                                       daisyChainIndex, cardIndex);
            return new VersionData(name, c, r,
                                   "Press and hold button to start update (refer to install notes)",
                                   true, "Update", connector, daisyChainIndex, cardIndex);
        }
    }
}
