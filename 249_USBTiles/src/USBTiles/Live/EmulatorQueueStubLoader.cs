/*
 * Builds and sends four kinds of message, one per overridden hook, each with its own numeric code
 * (26, 25, 24 or 41). Each hook creates a message with ListMemory, writes childUrl as a byte,
 * writes one payload, calls SearchComponent, and then hands it to parentVersion.SavePage under
 * FreeAddin of the same code.
 */
namespace USBTiles.Live
{
    class EmulatorQueueStubLoader : DomainStreamStubLoader
    {

        //  Constructors
        public EmulatorQueueStubLoader(ComponentTableStubLoader urlList, int cancelInitialized)
            : base(urlList, cancelInitialized)
        {
        }


        /// <summary>
        /// Code 26: the payload is base.DisconnectImage, written with OrderLine as is rather than
        /// through SplitStore.
        /// </summary>
        protected override void RemoveResource()
        {
            PRIRORA.TempestSerialProtocol.PluginTokenStubLoader inbox = PRIRORA.TempestSerialProtocol.PluginTokenStubLoader.ListMemory(26);


            // The cast keeps only the low 8 bits in an unchecked context, so a childUrl of 300 is
            // written as 44.
            inbox.OrderLine((byte)childUrl);


            inbox.OrderLine(base.DisconnectImage);


            inbox.SearchComponent();

            // FreeAddin gets the same code as ListMemory. When changing one, change the other to
            // match.
            parentVersion.SavePage(base.FreeAddin(26), inbox, false);
        }

        protected override void TestMethod()
        {
            PRIRORA.TempestSerialProtocol.PluginTokenStubLoader inbox = PRIRORA.TempestSerialProtocol.PluginTokenStubLoader.ListMemory(25);


            inbox.OrderLine((byte)childUrl);


            inbox.DetachBitmap(base.ExitTreeNode.SplitStore());


            inbox.SearchComponent();

            parentVersion.SavePage(base.FreeAddin(25), inbox, false);
        }

        protected override void QuotePackage()
        {
            PRIRORA.TempestSerialProtocol.PluginTokenStubLoader inbox = PRIRORA.TempestSerialProtocol.PluginTokenStubLoader.ListMemory(24);


            inbox.OrderLine((byte)childUrl);


            inbox.DetachBitmap(base.SelectAction.SplitStore());


            inbox.SearchComponent();

            parentVersion.SavePage(base.FreeAddin(24), inbox, false);
        }


        /// <summary>
        /// Same steps and SelectAction payload as QuotePackage. Only the code differs: 41 instead
        /// of 24.
        /// </summary>
        protected override void FormatDomain()
        {
            PRIRORA.TempestSerialProtocol.PluginTokenStubLoader inbox = PRIRORA.TempestSerialProtocol.PluginTokenStubLoader.ListMemory(41);


            inbox.OrderLine((byte)childUrl);


            inbox.DetachBitmap(base.SelectAction.SplitStore());


            inbox.SearchComponent();

            parentVersion.SavePage(base.FreeAddin(41), inbox, false);
        }
    }
}
