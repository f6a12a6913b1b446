namespace USBTiles
{
    /// <summary>A <see cref="DomainTokenStubLoader">USB Tile</see> that is used for false peak Readings.</summary>
    public class DialogStackStubLoader : DomainTokenStubLoader
    {
        /// <summary>
        /// The minimum starts at 0 dB, so positive dB readings never show, and no entries display
        /// 0.
        /// </summary>
        private const double lastMessage = 0;
        private const double fontDisposed = -1000;

        /// <summary>Instantiates a <see cref="DomainTokenStubLoader">NumberTile</see>.</summary>
        /// <param name="urlList">The name of the <see cref="Element">Control</see>.</param>
        /// <param name="cancelInitialized">The <see cref="PRIRORA.NetworkTypes.AssignerRegularity">attributes</see> of the tile.</param>
        /// <param name="parentVersion">The minimum width of the tile in grid squares.</param>
        /// <param name="childUrl">The minimum height of the tile in grid squares.</param>
        /// <param name="userDataID">The strings and numbers used in unit conversions.</param>
        /// <param name="categoryID">The fonts for drawing text on the LED.</param>
        public DialogStackStubLoader(string urlList, PRIRORA.NetworkTypes.AssignerRegularity cancelInitialized, int parentVersion, int childUrl, DirectoryQueueStubLoader userDataID, FunctionQueueStubLoader categoryID) :
            base(urlList, cancelInitialized, parentVersion, childUrl, userDataID, categoryID)
        {
        }

        /// <summary>
        ///     Updates <see cref="DomainTokenStubLoader.fontID">font</see> in the current screen with the value extracted from
        ///     <see cref="DomainTokenStubLoader.versionPosition">meterArray</see>.
        /// </summary>
        public override void EditReference()
        {
            if (versionPosition == null || uriSet != PRIRORA.NetworkTypes.OutputValidity.Valid)
            {
                fontID.SplitStore();
                return;
            }

            double reduction = lastMessage; // In dB.
            System.Collections.Generic.List<PRIRORA.NetworkTypes.MeterEntry> meterEntries = versionPosition.MeterEntries;
            bool processed = false;
            foreach (PRIRORA.NetworkTypes.MeterEntry meterEntry in meterEntries)
            {
                double d = MeterSlots.EditorSerializerRegistryTree.JoinAspect(meterEntry);
                // Any invalid entry clears the display, but the loop still runs to the end; the
                // literal 9.0 is also treated as invalid.
                if (double.IsNaN(d) || d == 9.0 || d < 0.0)
                {
                    processed = true;
                    continue;
                }

                // Minimum is worst reduction.
                double pV = d > 0.0 ? 20.0 * System.Math.Log10(d) : fontDisposed; // In dB.

                reduction = System.Math.Min(reduction, pV);
            }

            if (processed)
            {
                fontID.SplitStore();
                return;
            }

            fontID.DisconnectDialog(reduction);
        }
    }
}
