namespace USBTiles
{
    /// <summary>A <see cref="DomainTokenStubLoader">USB Tile</see> which aggregates its meter values with a maximum or a minimum.</summary>
    public abstract class StubDictionaryStubLoader : DomainTokenStubLoader
    {
        public enum LineLayoutStubLoader
        {
            urlList = 0,
            cancelInitialized = 1,
        }

        /// <summary>
        /// Stands in for minus infinity when the linear value is exactly zero, since log10(0) would
        /// give negative infinity.
        /// </summary>
        private const double fontDisposed = -1000;
        private readonly LineLayoutStubLoader nodeList;

        /// <summary>
        ///     Instantiates a <see cref="StubDictionaryStubLoader">StubTile</see> which aggregates its meter values.
        /// </summary>
        /// <param name="urlList">The name of the <see cref="Element">Control</see>.</param>
        /// <param name="cancelInitialized">The <see cref="PRIRORA.NetworkTypes.AssignerRegularity">attributes</see> of the tile.</param>
        /// <param name="parentVersion">The minimum width of the tile in grid squares.</param>
        /// <param name="childUrl">The minimum height of the tile in grid squares.</param>
        /// <param name="userDataID">The strings and numbers used in unit conversions.</param>
        /// <param name="categoryID">The fonts for drawing text on the LED.</param>
        /// <param name="keywordsCount">The aggregation function.</param>
        protected StubDictionaryStubLoader(string urlList, PRIRORA.NetworkTypes.AssignerRegularity cancelInitialized, int parentVersion, int childUrl, DirectoryQueueStubLoader userDataID, FunctionQueueStubLoader categoryID, LineLayoutStubLoader keywordsCount) :
            base(urlList, cancelInitialized, parentVersion, childUrl, userDataID, categoryID)
        {
            nodeList = keywordsCount;
        }

        /// <summary>
        ///     Updates <see cref="DomainTokenStubLoader.fontID">font</see> in the current screen with the value extracted from
        ///     <see cref="DomainTokenStubLoader.versionPosition">meterArray</see>.
        /// </summary>
        public override void EditReference()
        {
            // An empty entry list is treated as no data here, which keeps agg from staying null
            // only because the loop never ran.
            if (versionPosition == null || versionPosition.MeterEntries == null || versionPosition.MeterEntries.Count == 0 ||
                uriSet != PRIRORA.NetworkTypes.OutputValidity.Valid)
            {
                fontID.SplitStore();
                return;
            }

            double? agg = null;
            System.Collections.Generic.List<PRIRORA.NetworkTypes.MeterEntry> meterEntries = versionPosition.MeterEntries;
            foreach (PRIRORA.NetworkTypes.MeterEntry meterEntry in meterEntries)
            {
                double d = MeterSlots.EditorSerializerRegistryTree.JoinAspect(meterEntry);
                // One invalid entry discards the whole set, and the display is cleared instead of
                // showing a partial result.
                if (double.IsNaN(d) || d < 0.0)
                {
                    agg = null;
                    break;
                }

                double pV = d > 0.0 ? 20 * System.Math.Log10(d) : fontDisposed; // In dB.
                // The first valid entry seeds the result, so the aggregate is a true maximum or
                // minimum and is not biased by a start value.
                if (!agg.HasValue)
                {
                    agg = pV;
                }
                else
                {
                    switch (nodeList)
                    {
                        // Only urlList takes the maximum; every other value, including
                        // cancelInitialized, takes the minimum.
                        case LineLayoutStubLoader.urlList:
                            agg = System.Math.Max(agg.Value, pV);
                            break;
                        default:
                            agg = System.Math.Min(agg.Value, pV);
                            break;
                    }
                }
            }

            if (!agg.HasValue)
            {
                fontID.SplitStore();
                return;
            }

            fontID.DisconnectDialog(agg.Value);
        }
    }
}
