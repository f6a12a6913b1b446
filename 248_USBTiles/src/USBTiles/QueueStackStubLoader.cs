/*
 * Runs a single button whose symbol is one of two display values chosen by a bool. InsertConfig
 * picks the starting symbol for the current mode, and switch-on events toggle it in Standard or
 * clear it in Ramp.
 */
namespace USBTiles
{
    using PRIRORA.Assigner;
    using PRIRORA.NetworkTypes;

    public class QueueStackStubLoader : DirectoryInvokerStubLoader
    {
        /// <summary>
        /// Selects sessionDisposed when true and firstOutput when false.
        /// </summary>
        private bool physicalOnly;

        public QueueStackStubLoader(string urlList, AssignerRegularity cancelInitialized, int parentVersion, int childUrl)
            : base(urlList, cancelInitialized, parentVersion, childUrl, DisplayAs.Button)
        {
        }

        internal override void InsertConfig()
        {
            switch (this.TileTestMode)
            {
                case TileTestModeType.Off:
                case TileTestModeType.Standard:
                case TileTestModeType.Delta:
                    this.physicalOnly = false;
                    break;
                case TileTestModeType.Ramp:
                    // Ramp starts with the true symbol so that a press can clear it.
                    this.physicalOnly = true;
                    break;
            }
            RemoveSymbol(this.physicalOnly);
        }

        protected override void Input(ValueEventArgs e)
        {
            SwitchValueEventArgs switchValue = e as SwitchValueEventArgs;
            if (switchValue == null)
            {
                return;
            }

            // Releases are ignored, and Off and Delta ignore presses as well.
            if (switchValue.SwitchValue == SwitchEventType.SwitchOn)
            {
                switch (this.TileTestMode)
                {
                    case TileTestModeType.Standard:
                        this.physicalOnly = !this.physicalOnly;
                        RemoveSymbol(this.physicalOnly);
                        break;
                    case TileTestModeType.Ramp:
                        RemoveSymbol(false);
                        break;
                }
            }
        }

        /// <summary>
        /// Internal and virtual so that owners such as MenuStubLoader can set this button's symbol
        /// directly.
        /// </summary>
        internal virtual void RemoveSymbol(bool parentVersion)
        {
            this.SendToDisplays(parentVersion ? sessionDisposed : firstOutput);
        }
    }
}
