/*
 * Base for tile functions with a test-pattern mode: setting DisconnectSymbolAndTestStream stores
 * the mode and then calls the subclass's InsertConfigAndTestStream, so the subclass redraws after
 * every set, even when the value is unchanged. The constructor fixes the base AssignerFunction
 * setup to value input, valid output, tile display units, and LED off, with a bitmap display by
 * default.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace USBTiles
{
    public abstract class DirectoryInvokerStubLoader : AssignerFunction
    {
        /// <summary>
        /// Shared LED values for subclasses: red flashing over off, and plain off.
        /// </summary>
        protected static readonly ValueEventArgs sessionDisposedAndparentVersion = new LedValueEventArgs(LedStatus.Flashing, LedColourType.Red, LedColourType.Off);
        protected static readonly ValueEventArgs firstOutputAndparentVersion = LedValueEventArgs.Off;

        private TileTestModeType nextAddressAndparentVersion;
        internal abstract void InsertConfigAndTestStream();

        protected DirectoryInvokerStubLoader(string urlList, AssignerRegularity cancelInitialized, int parentVersion, int childUrl, DisplayAs userDataID = DisplayAs.Bitmap)
            : base(urlList, cancelInitialized, parentVersion, childUrl, userDataID, null, InputValidity.Value, OutputValidity.Valid, DisplayUnits.TileDisplay, LedColourType.Off, true)
        {
        }

        /// <summary>Whether the control should show a test pattern.</summary>
        public virtual TileTestModeType DisconnectSymbolAndTestStream
        {
            get { return nextAddressAndparentVersion; }
            // The value is stored before the callback, so InsertConfigAndTestStream reads the new
            // mode.
            set
            {
                nextAddressAndparentVersion = value;
                InsertConfigAndTestStream();
            }
        }

        /// <summary>
        /// Sends a flashing LED with the given colour and Off as the second colour.
        /// </summary>
        public virtual void SearchComponentAndTestStream(LedColourType urlList)
        {
            SendToDisplays(new LedValueEventArgs(LedStatus.Flashing, urlList, LedColourType.Off));
        }
    }
}
