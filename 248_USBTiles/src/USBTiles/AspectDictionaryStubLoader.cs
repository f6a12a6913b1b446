namespace USBTiles
{
    /// <summary>A <see cref="StubDictionaryStubLoader">USB Tile</see> that is used for gain reduction.</summary>
    public class AspectDictionaryStubLoader : StubDictionaryStubLoader
    {
        /// <summary>Instantiates a <see cref="StubDictionaryStubLoader">GainReductionTile</see>.</summary>
        /// <param name="urlList">The name of the <see cref="Element">Control</see>.</param>
        /// <param name="cancelInitialized">The <see cref="PRIRORA.NetworkTypes.AssignerRegularity">attributes</see> of the tile.</param>
        /// <param name="parentVersion">The minimum width of the tile in grid squares.</param>
        /// <param name="childUrl">The minimum height of the tile in grid squares.</param>
        /// <param name="userDataID">The strings and numbers used in unit conversions.</param>
        /// <param name="categoryID">The fonts for drawing text on the LED.</param>
        public AspectDictionaryStubLoader(string urlList, PRIRORA.NetworkTypes.AssignerRegularity cancelInitialized, int parentVersion, int childUrl, DirectoryQueueStubLoader userDataID, FunctionQueueStubLoader categoryID) :
            base(urlList, cancelInitialized, parentVersion, childUrl, userDataID, categoryID, LineLayoutStubLoader.cancelInitialized)
        {
        }
    }
}
