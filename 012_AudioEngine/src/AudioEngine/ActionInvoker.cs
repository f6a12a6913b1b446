/*
 * Keeps one integer value, which starts at and can be reset to MemoryCollection.cancelInitialized,
 * and sends it as a ConfigQueue message to the target given at construction. The setter,
 * RebuildImage and SplitStore all take one lock, so storing a value and sending it are not
 * interleaved with another send from this object.
 */
namespace AudioEngine
{
    internal sealed class ActionInvoker : DspIO.AspectProviderRegistryTree
    {
        private readonly OptionsSerializer urlList;
        /// <summary>
        /// Lock object that pairs each stored value with its send.
        /// </summary>
        private readonly object cancelInitialized = new object();
        private int parentVersion = MemoryCollection.cancelInitialized;

        internal ActionInvoker(OptionsSerializer urlList, int cancelInitialized)
            : base(cancelInitialized)
        {
            this.urlList = urlList;
            ExtractBuilder(cancelInitialized);
        }

        public override int QuoteOptions
        {
            get
            {
                return parentVersion;
            }

            protected set
            {
                lock (cancelInitialized)
                {
                    parentVersion = value;
                    // Every assignment sends, even when the value is unchanged.
                    QuoteSymbol(urlList);
                }
            }
        }

        public override bool NavigateSolution()
        {
            QuoteOptions = MemoryCollection.cancelInitialized;
            return true;
        }

        private void QuoteSymbol(BuilderOptions urlList)
        {
            // When CheckMenuItem is false nothing is sent, but the value stays stored for a later
            // SplitStore or RebuildImage.
            if (!CheckMenuItem)
            {
                return;
            }

            // The message carries HideMethod first, then the current value.
            ConfigQueue complexcommand = ConfigQueue.UnregisterEditor(102, 128);
            complexcommand.DisconnectDialog(HideMethod);
            complexcommand.DisconnectDialog(parentVersion);
            urlList.DeleteToolbox(complexcommand, false);
        }

        public void RebuildImage(BuilderOptions urlList)
        {
            lock (cancelInitialized)
            {
                QuoteSymbol(urlList);
            }
        }

        protected override void SplitStore()
        {
            base.SplitStore();
            lock (cancelInitialized)
            {
                // After the base step, only a value that differs from the reset default is resent,
                // so nothing goes out right after NavigateSolution.
                if (CheckMenuItem && parentVersion != MemoryCollection.cancelInitialized)
                {
                    QuoteSymbol(urlList);
                }
            }
        }
    }
}
