namespace USBTiles
{
    /// <summary>A <see cref="Element">USB Tile</see> that can display meter information on the LED.</summary>
    public abstract class DomainTokenStubLoader : PRIRORA.AssignerLib.AssignerControl
    {
        protected PRIRORA.NetworkTypes.OutputValidity uriSet;
        protected PRIRORA.DisplayUtils.MeterFormatConverter.SingleMeterBarInfo versionPosition;
        protected readonly FunctionQueueStubLoader fontID;
        protected readonly DirectoryQueueStubLoader lineCount;

        /// <summary>Instantiates a <see cref="DomainTokenStubLoader">DataTile</see>.</summary>
        /// <param name="urlList">The name of the <see cref="Element">Control</see>.</param>
        /// <param name="cancelInitialized">The <see cref="PRIRORA.NetworkTypes.AssignerRegularity">attributes</see> of the tile.</param>
        /// <param name="parentVersion">The minimum width of the tile in grid squares.</param>
        /// <param name="childUrl">The minimum height of the tile in grid squares.</param>
        /// <param name="userDataID">The strings and numbers used in unit conversions.</param>
        /// <param name="categoryID">The fonts for drawing text on the LED.</param>
        protected DomainTokenStubLoader(string urlList, PRIRORA.NetworkTypes.AssignerRegularity cancelInitialized, int parentVersion, int childUrl, DirectoryQueueStubLoader userDataID, FunctionQueueStubLoader categoryID) :
            base(urlList, cancelInitialized, parentVersion, childUrl)
        {
            // Registration happens before the fields below are set, so anything it calls back into
            // sees null fonts and conversion data.
            ConditionTypeStubLoader.Instance.BatchBuildProject(this);

            uriSet = PRIRORA.NetworkTypes.OutputValidity.Unknown;

            lineCount = userDataID;
            fontID = categoryID;
        }

        /// <summary>
        ///     Sends an input event to the <see cref="DomainTokenStubLoader">DataTile</see> so that it can update its
        ///     value.
        /// </summary>
        /// <param name="e">The event.</param>
        public override void Prepare(PRIRORA.NetworkTypes.PrepareEventArgs e)
        {
            // Update OutputValidity.
            uriSet = e.OutputValid;

            // Convert the MeterArray from the e.
            PRIRORA.NetworkTypes.MeterPrepareEventArgs meterPrepareEventArgs = e as PRIRORA.NetworkTypes.MeterPrepareEventArgs;
            // Only the first converted meter bar is kept; no event, or an event with no sources,
            // clears it, and EditReference then blanks the display.
            versionPosition = meterPrepareEventArgs == null || meterPrepareEventArgs.NumMeterSources == 0 ? null : PRIRORA.DisplayUtils.MeterFormatConverter.ProcessPrepareData(1, meterPrepareEventArgs)[0];

            // Update font colour.
            if (e.DisplayAs == PRIRORA.NetworkTypes.DisplayAs.Normal)
            {
                fontID.LoadWindow(e.BaseColour);
            }
            else
            {
                fontID.LoadWindow(PRIRORA.NetworkTypes.LedColourType.None);
            }
        }

        /// <summary>
        ///     Sends a <see cref="PRIRORA.NetworkTypes.NetworkEvents.ReceiveValueFromUi">ValueEvent</see> to the <see
        ///     cref="DomainTokenStubLoader">DataTile</see> so that it can display the value on the LED.
        /// </summary>
        /// <param name="e">The event.</param>
        public override void Display(PRIRORA.NetworkTypes.ValueEventArgs e)
        {
            PRIRORA.NetworkTypes.IntValueEventArgs eCast = e as PRIRORA.NetworkTypes.IntValueEventArgs;
            // Value events that are not integer values are ignored, and the display keeps its
            // previous value.
            if (eCast == null)
            {
                return;
            }

            fontID.SortForm(eCast.IntValue);
        }

        /// <summary>
        ///     Updates <see cref="fontID">fonts</see> in the current screen with the value extracted from <see cref="versionPosition">meterArray</see>.
        /// </summary>
        public abstract void EditReference();
    }
}
