/*
 * Drives the test LED of one encoder function in the mode set through FormatActivity. Touch and
 * switch events from the two event functions made in the constructor, along with real-valued
 * Input, update four fields and choose the pattern sent to SendToDisplays. timerList is the
 * whole-number position, activeContainer and reasonLength record whether touch and switch are
 * held, and logDisposed is the on/off state the switch toggles. In Switch mode, holding the touch
 * shows one of three colours picked by position, and releasing it restores the on/off pattern.
 */
namespace USBTiles
{
    using PRIRORA.AssignerLib;
    using PRIRORA.NetworkTypes;

    public class TreeNodeContextAspectToken : TreeNodeInfoAspectToken
    {
        private int timerList;

        private bool activeContainer;

        private bool reasonLength;

        private bool logDisposed;

        public TreeNodeContextAspectToken(string queryID, AssignerRegularity activeFont, int sessionCache, int uriHandle)
            : base(queryID, activeFont, sessionCache, uriHandle)
        {
            new EventSwitchAssignerFunction(queryID + ".Touch", activeFont, sessionCache, uriHandle, this.GenerateStream);
            new EventSwitchAssignerFunction(queryID + ".Switch", activeFont, sessionCache, uriHandle, this.ResolveReference);
        }

        /// <summary>
        /// Entry 0, 1 or 2 is the colour shown for position 0, 1 or 2.
        /// </summary>
        private static readonly ValueEventArgs[] optionsCollection = new ValueEventArgs[] { 
            new LedValueEventArgs(LedStatus.Pulse, LedColourType.Yellow, LedColourType.Red), 
            new LedValueEventArgs(LedStatus.Pulse, LedColourType.Cyan, LedColourType.Red), 
            new LedValueEventArgs(LedStatus.Pulse, LedColourType.Violet, LedColourType.Red) };

        /// <summary>
        /// 3 − 0.01 = 2.99 is the top of the range set in CollatePrepareData. Truncating any value
        /// up to 2.99 gives at most 2, a valid index into optionsCollection, while 3.0 would give
        /// 3.
        /// </summary>
        private static readonly double idHandle = TreeNodeContextAspectToken.optionsCollection.Length - 0.01d;

        internal override void ReduceGroup()
        {
            // Switch mode starts off (green pulse not shown) and Helm starts on; other modes keep
            // the previous logDisposed. The position then resets to 0.
            switch (FormatActivity)
            {
                case TileTestModeType.Switch:
                    this.logDisposed = false;
                    break;
                case TileTestModeType.Helm:
                    this.logDisposed = true;
                    break;
            }

            this.ShowBuilder(this.logDisposed);
            this.timerList = 0;
        }

        protected override void Input(ValueEventArgs e)
        {
            RealValueEventArgs rve = e as RealValueEventArgs;
            if (rve != null)
            {
                this.UnregisterToolbar(rve);
                // The value is also echoed to the displays, in every mode.
                this.SendToDisplays((ValueEventArgs)rve);
            }
        }

        private void UnregisterToolbar(RealValueEventArgs queryID)
        {
            if (FormatActivity != TileTestModeType.Switch)
            {
                return;
            }

            // The cast truncates toward zero: 1.7 becomes 1 and 2.99 becomes 2.
            int requested = (int)queryID.RealValue;
            if (requested == timerList)
            {
                return;
            }

            timerList = requested;
            // The colour follows the position only while the touch is held and the switch is not
            // pressed.
            if (activeContainer && !reasonLength)
            {
                SplitGroup();
            }
        }

        private void GenerateStream(EventSwitchAssignerFunction queryID, SwitchValueEventArgs activeFont)
        {
            if (FormatActivity != TileTestModeType.Switch)
            {
                return;
            }

            switch (activeFont.SwitchValue)
            {
                case SwitchEventType.PushDown:
                    this.activeContainer = true;
                    this.SplitGroup();
                    break;
                case SwitchEventType.PushUp:
                    this.activeContainer = false;
                    this.ShowBuilder(logDisposed);
                    break;
            }
        }

        private void ResolveReference(EventSwitchAssignerFunction queryID, SwitchValueEventArgs activeFont)
        {
            switch (activeFont.SwitchValue)
            {
                case SwitchEventType.PushDown:
                    // Set in every mode, including NotToRunLogic.
                    this.reasonLength = true;
                    switch (FormatActivity)
                    {
                        case TileTestModeType.NotToRunLogic:
                            break;
                        case TileTestModeType.Switch:
                            logDisposed = !logDisposed;
                            ShowBuilder(logDisposed);
                            break;
                        case TileTestModeType.Helm:
                            // Helm shows steady red without changing logDisposed.
                            ShowBuilder(false);
                            break;
                    }

                    break;
                case SwitchEventType.PushUp:
                    this.reasonLength = false;
                    break;
            }
        }

        private void ShowBuilder(bool queryID)
        {
            this.SendToDisplays(queryID ? TreeNodeContextAspectToken.previousNode : TreeNodeContextAspectToken.rootContainer);
        }

        private void SplitGroup()
        {
            this.SendToDisplays(TreeNodeContextAspectToken.optionsCollection[timerList]);
        }

        protected override void CollatePrepareData()
        {
            if (this.PrepareData == null)
            {
                // Created on first use; later calls reuse the same object.
                this.PrepareData = new RealPrepareEventArgs();
            }

            RealPrepareEventArgs rpv = this.PrepareData as RealPrepareEventArgs;
            rpv.TravelMin = rpv.ScaledMin = 0;
            rpv.TravelMax = rpv.ScaledMax = idHandle;
            base.CollatePrepareData();
        }
    }
}
