/*
 * Runs a button with two switch children, .Touch and .Switch, plus a real input that picks one of
 * three flashing LED colours. The real value is truncated to an index into idCount, and while the
 * touch is held and the switch is not, the button flashes the colour for that index. The switch
 * toggles a plain two-state symbol, and releasing the touch restores that symbol.
 */
namespace USBTiles
{
    using PRIRORA.Assigner;
    using PRIRORA.AssignerLib;
    using PRIRORA.NetworkTypes;

    public class VectorDesignerStubLoader : DirectoryInvokerStubLoader
    {
        #region Private Member Variables

        /// <summary>
        /// Last truncated real value, used as the index into idCount.
        /// </summary>
        private int parentVersion;
        /// <summary>
        /// True while the .Touch child is held; it is only set in Standard.
        /// </summary>
        private bool cancelInitialized;
        /// <summary>
        /// True while the .Switch child is held; it stops ToggleImage from updating the colour.
        /// </summary>
        private bool initialized;
        private bool physicalOnly;

        private static readonly ValueEventArgs[] idCount = new ValueEventArgs[]
            {
                new LedValueEventArgs(LedStatus.Flash, LedColourType.Amber, LedColourType.Off), 
                new LedValueEventArgs(LedStatus.Flash, LedColourType.Green, LedColourType.Off), 
                new LedValueEventArgs(LedStatus.Flash, LedColourType.Red, LedColourType.Off)
            };

        /// <summary>
        /// Top of the prepare range, 3 - 0.01 = 2.99, so truncating any value in range gives index
        /// 0, 1 or 2.
        /// </summary>
        private static readonly double parentName = idCount.Length - 0.01;

        #endregion

        #region Constructors

        public VectorDesignerStubLoader(string urlList, AssignerRegularity cancelInitialized, int parentVersion, int childUrl)
            : base(urlList, cancelInitialized, parentVersion, childUrl, DisplayAs.Button)
        {
            // The children are not stored here; they call back into this tile through RemovePlugin
            // and OrderCommand.
            new EventSwitchAssignerFunction(urlList + ".Touch", cancelInitialized, parentVersion, childUrl, RemovePlugin);
            new EventSwitchAssignerFunction(urlList + ".Switch", cancelInitialized, parentVersion, childUrl, OrderCommand);
        }

        #endregion

        #region Prepare

        internal override void InsertConfig()
        {
            // Off and Delta keep the previous toggle state.
            switch (TileTestMode)
            {
                case TileTestModeType.Standard:
                    this.physicalOnly = false;
                    break;
                case TileTestModeType.Ramp:
                    this.physicalOnly = true;
                    break;
            }

            RemoveSymbol(this.physicalOnly);
            // The index resets to 0, so the first touch after prepare flashes amber.
            this.parentVersion = 0;
        }

        protected override void Input(ValueEventArgs e)
        {
            RealValueEventArgs realOutput = e as RealValueEventArgs;
            if (realOutput != null)
            {
                ToggleImage(realOutput);
                this.SendToDisplays(realOutput);
            }
        }

        #endregion

        #region Base Class Overrides
        #region Input

        private void ToggleImage(RealValueEventArgs realOutput)
        {
            if (this.TileTestMode != TileTestModeType.Standard)
            {
                return;
            }

            // UpdateMemory indexes idCount directly, so incoming values must stay within 0 to
            // 2.99; for example, 1.7 truncates to 1, which selects the green flash.
            int n = (int)realOutput.RealValue;
            // Repeated values within the same integer step cause no update.
            if (n == this.parentVersion)
            {
                return;
            }

            this.parentVersion = n;
            // The colour follows the value only while the tile is touched and the switch is not
            // held.
            if (this.cancelInitialized && !this.initialized)
            {
                UpdateMemory();
            }

        }

        private void RemovePlugin(EventSwitchAssignerFunction parentVersion, SwitchValueEventArgs cancelInitialized)
        {
            if (this.TileTestMode != TileTestModeType.Standard)
            {
                return;
            }

            switch (cancelInitialized.SwitchValue)
            {
                case SwitchEventType.SwitchOn:
                    this.cancelInitialized = true;
                    UpdateMemory();
                    break;
                case SwitchEventType.SwitchOff:
                    // Releasing the touch restores the two-state symbol that the flash replaced.
                    this.cancelInitialized = false;
                    RemoveSymbol(this.physicalOnly);
                    break;
            }
        }

        private void OrderCommand(EventSwitchAssignerFunction parentVersion, SwitchValueEventArgs cancelInitialized)
        {
            // The held flag is tracked in every mode, but the symbol changes only in Standard and
            // Ramp.
            switch (cancelInitialized.SwitchValue)
            {
                case SwitchEventType.SwitchOn:
                    this.initialized = true;
                    switch (TileTestMode)
                    {
                        case TileTestModeType.Standard:
                            this.physicalOnly = !this.physicalOnly;
                            RemoveSymbol(this.physicalOnly);
                            break;
                        case TileTestModeType.Ramp:
                            RemoveSymbol(false);
                            break;
                    }
                    break;
                case SwitchEventType.SwitchOff:
                    this.initialized = false;
                    break;
            }
        }

        private void RemoveSymbol(bool parentVersion)
        {
            this.SendToDisplays(parentVersion ? sessionDisposed : firstOutput);
        }

        /// <summary>
        /// Shows the flashing colour for the current index, so parentVersion must be 0, 1 or 2.
        /// </summary>
        private void UpdateMemory()
        {
            this.SendToDisplays(idCount[this.parentVersion]);
        }
        #endregion

        #region Prepare Again

        protected override void CollatePrepareData()
        {
            if (this.PrepareData == null)
            {
                this.PrepareData = new RealPrepareEventArgs();
            }

            RealPrepareEventArgs realPrepareData = this.PrepareData as RealPrepareEventArgs;

            realPrepareData.TravelMin = realPrepareData.ScaledMin = 0;
            realPrepareData.TravelMax = realPrepareData.ScaledMax = parentName;

            base.CollatePrepareData();
        }

        #endregion
        #endregion
    }
}
