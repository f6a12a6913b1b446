/*
 * Drives a tile that splits one integer level across a set of meter child functions, with
 * behaviour that depends on the tile test mode. The constructor builds one child per meter entry,
 * keyed by the entry's urlList, and takes the full-scale value from TestStream. InsertConfig
 * resets state for the current mode, Input updates the level from real or switch events, and
 * SearchComponent counts calls so it can toggle the level periodically. Each of these paths ends
 * in Change, which pushes per-meter values to the children. The static ProcessAndTestStream sets
 * the toggle period and can be edited through the fader that DetachTextFile creates.
 */
namespace USBTiles
{
    using System;
    using System.Collections.Generic;
    using PRIRORA.Assigner;
    using PRIRORA.AssignerLib;
    using PRIRORA.NetworkTypes;

    public class DatabaseManagerStubLoader : DirectoryInvokerStubLoader
    {
        #region Private Member Variables

        /// <summary>
        /// Meter list given to the constructor; its enumeration order is the order in which Change
        /// fills the meters.
        /// </summary>
        private readonly DatabaseInfoStubLoader cancelID;
        /// <summary>
        /// Child display per meter, keyed by meter.urlList; Dictionary.Add throws on a duplicate
        /// key, so meter names must be unique within the list.
        /// </summary>
        private readonly Dictionary<string, DirectoryStubLoader> windowID = new Dictionary<string, DirectoryStubLoader>();
        /// <summary>
        /// Full-scale level taken from TestStream: the Standard target, the Ramp start value and
        /// the top of the prepare range.
        /// </summary>
        protected readonly int filterInstance;
        /// <summary>
        /// Current integer level that Change distributes across the meters.
        /// </summary>
        protected int handlerToken;
        /// <summary>
        /// Calls to SearchComponent since the last toggle.
        /// </summary>
        protected int lineCollection;
        /// <summary>
        /// Toggle state flipped by SearchComponent; true goes with a full-scale level and false
        /// with 0.
        /// </summary>
        protected bool windowHandle;
        /// <summary>
        /// When false in Standard or Ramp, Change sends 0 to every meter instead of splitting the
        /// level.
        /// </summary>
        protected bool childWrapper;

        #endregion

        #region Constructor

        public DatabaseManagerStubLoader(string urlList, AssignerRegularity cancelInitialized, int parentVersion, int childUrl, DatabaseInfoStubLoader userDataID)
            : base(urlList, cancelInitialized, parentVersion, childUrl, DisplayAs.TilePassword)
        {
            this.cancelID = userDataID;

            DirectoryStubLoader hLed;
            foreach (DirectoryQueueStubLoader meter in userDataID)
            {
                hLed = new DirectoryStubLoader(urlList + "." + meter.urlList, cancelInitialized, parentVersion, childUrl);
                this.windowID.Add(meter.urlList, hLed);
            }

            this.filterInstance = userDataID.TestStream;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Shared by every instance: the number of SearchComponent calls between toggles, default
        /// 60. The setter stores the absolute value, so -30 becomes 30, and Math.Abs throws
        /// OverflowException for int.MinValue.
        /// </summary>
        private static int messageDisposed = 60;
        public static int ProcessAndTestStream
        {
            get
            {
                return messageDisposed;
            }
            set
            {
                messageDisposed = Math.Abs(value);
            }
        }

        #endregion

        #region Base Class Overrides

        #region Input

        protected override void Input(ValueEventArgs e)
        {
            // Only Standard and Ramp react to input; Off and Delta discard every event.
            if (this.TileTestMode != TileTestModeType.Standard && this.TileTestMode != TileTestModeType.Ramp)
            {
                return;
            }

            RealValueEventArgs realValue = e as RealValueEventArgs;
            if (realValue == null)
            {
                SwitchValueEventArgs switchValue = e as SwitchValueEventArgs;
                if (switchValue == null)
                {
                    return;
                }

                // In Ramp a switch event leaves childWrapper unchanged and only re-sends the
                // current meter values.
                if (this.TileTestMode == TileTestModeType.Standard)
                {
                    this.childWrapper = switchValue.SwitchValue == SwitchEventType.SwitchOn;
                }

                Change();
                return;
            }

            int newRealValue = realValue.RealValueAsInt;

            switch (this.TileTestMode)
            {
                case TileTestModeType.Standard:
                    // Check against last received value so we don't end up sending the same integer value over and over
                    if (this.handlerToken != newRealValue)
                    {
                        this.handlerToken = newRealValue;
                        Change();

                        // Output is Valid only while the level equals the full-scale value, for
                        // example 100 of 100; any other level is Rejected.
                        SetOutputValidity(this.handlerToken == this.filterInstance
                                              ? OutputValidity.Valid
                                              : OutputValidity.Rejected, true);
                    }
                    break;
                case TileTestModeType.Ramp:
                    // Ramp accepts only decreases, so the level can fall from full scale but
                    // cannot climb back until InsertConfig runs again.
                    if (newRealValue < this.handlerToken)
                    {
                        this.handlerToken = newRealValue;
                        Change();

                        // Reaching 0 ends the ramp by rejecting both input and output.
                        if (this.handlerToken == 0)
                        {
                            SetInputValidity(InputValidity.Rejected, true);
                            SetOutputValidity(OutputValidity.Rejected, true);
                        }
                    }
                    break;
            }

            // Every real event is echoed to the displays, including unchanged values and rises
            // that Ramp ignored.
            this.SendToDisplays(realValue);
        }

        /// <summary>
        /// Pushes one integer to each meter child, chosen by mode and state; in Off mode nothing is
        /// sent.
        /// </summary>
        protected void Change()
        {
            switch (this.TileTestMode)
            {
                case TileTestModeType.Ramp:
                case TileTestModeType.Standard:
                    if (this.childWrapper)
                    {
                        // Fills the meters in list order, capping each at its DetachBookmark and
                        // carrying the remainder to the next. Example: level 25 with capacities
                        // 10, 10, 10 gives 10, 10, 5 while remaining goes 25, 15, 5, -5, and any
                        // meter after remaining reaches 0 or below gets 0.
                        int remaining = this.handlerToken;
                        foreach (DirectoryQueueStubLoader meter in this.cancelID)
                        {
                            IntValueEventArgs caretPosition;
                            if (remaining >= meter.DetachBookmark)
                            {
                                caretPosition = new IntValueEventArgs(meter.DetachBookmark);
                            }
                            else if (remaining <= 0)
                            {
                                caretPosition = new IntValueEventArgs(0);
                            }
                            else
                            {
                                caretPosition = new IntValueEventArgs(remaining);
                            }

                            this.windowID[meter.urlList].SendToDisplays(caretPosition);
                            remaining -= meter.DetachBookmark;
                        }
                    }
                    else
                    {
                        foreach (DirectoryQueueStubLoader meter in this.cancelID)
                        {
                            IntValueEventArgs zero = new IntValueEventArgs(0);
                            this.windowID[meter.urlList].SendToDisplays(zero);
                        }
                    }
                    break;
                case TileTestModeType.Delta:
                    // Delta ignores handlerToken: every meter reads 0 while windowHandle is true
                    // and its full DetachBookmark while it is false.
                    if (this.windowHandle)
                    {
                        foreach (DirectoryQueueStubLoader meter in this.cancelID)
                        {
                            IntValueEventArgs zero = new IntValueEventArgs(0);
                            this.windowID[meter.urlList].SendToDisplays(zero);
                        }
                    }
                    else
                    {
                        foreach (DirectoryQueueStubLoader meter in this.cancelID)
                        {
                            IntValueEventArgs full = new IntValueEventArgs(meter.DetachBookmark);
                            this.windowID[meter.urlList].SendToDisplays(full);
                        }
                    }
                    break;
            }
        }

        #endregion

        #region Prepare Again

        protected override void CollatePrepareData()
        {
            // Any existing PrepareData must already be a RealPrepareEventArgs, because the result
            // of the as-cast is used without a null check.
            if (this.PrepareData == null)
            {
                this.PrepareData = new RealPrepareEventArgs();
            }

            RealPrepareEventArgs realPrepareData = this.PrepareData as RealPrepareEventArgs;

            // Travel and scaled ranges both span 0 to the full-scale value, so a travel position
            // maps one to one onto the level.
            realPrepareData.TravelMin = realPrepareData.ScaledMin = 0;
            realPrepareData.TravelMax = realPrepareData.ScaledMax = this.filterInstance;

            base.CollatePrepareData();
        }

        #endregion

        #region Prepare

        internal override void InsertConfig()
        {
            // Sets yellow on this tile and on every meter child before the mode-specific reset.
            RegisterTeltanex(LedColourType.Yellow);
            SetInputValidity(InputValidity.Valid, true);
            // Standard starts Rejected because its level starts at 0, below full scale, and Input
            // marks it Valid once the level reaches filterInstance.
            SetOutputValidity(this.TileTestMode == TileTestModeType.Standard ? OutputValidity.Rejected : OutputValidity.Valid, true);

            switch (this.TileTestMode)
            {
                case TileTestModeType.Standard:
                case TileTestModeType.Delta:
                    this.handlerToken = 0;
                    this.lineCollection = 0;
                    this.windowHandle = false;
                    // Standard starts with the meters empty until a switch-on; Delta sets the flag
                    // true, although Change in Delta reads windowHandle instead.
                    this.childWrapper = this.TileTestMode != TileTestModeType.Standard;

                    // State is reset first because Change reads it; with windowHandle false, Delta
                    // starts with every meter full while Standard starts with all of them at 0.
                    Change();
                    PrepareAgain();

                    this.SendToDisplays(new RealValueEventArgs(0));
                    break;
                case TileTestModeType.Ramp:
                    // Ramp starts at full scale with every meter full, ready for Input to lower
                    // the level.
                    this.handlerToken = this.filterInstance;
                    this.childWrapper = true;

                    Change();
                    PrepareAgain();

                    this.SendToDisplays(new RealValueEventArgs(this.filterInstance));
                    break;
            }
        }

        /// <summary>
        /// Creates a fader named SoakModeFaderMoveCount whose initial value is the current
        /// ProcessAndTestStream; the instance is not kept here, and its IntInput writes the period
        /// back.
        /// </summary>
        public static void DetachTextFile()
        {
            new DriveTypeStubLoader("SoakModeFaderMoveCount", AssignerRegularity.Temporary, 0, 0);
        }

        public override void SearchComponent(LedColourType parentVersion)
        {
            // Example: with the default period of 60, the 60th call flips windowHandle, jumps the
            // level to full scale or 0, updates the displays and meters, and restarts the count. A
            // period of 0 or 1 toggles on every call.
            this.lineCollection++;
            if (this.lineCollection >= ProcessAndTestStream)
            {
                this.windowHandle = !this.windowHandle;
                this.handlerToken = this.windowHandle ? this.filterInstance : 0;
                this.SendToDisplays(new RealValueEventArgs(this.handlerToken));
                Change();
                this.lineCollection = 0;
            }

            // The colour is re-applied on every call, whether or not a toggle happened.
            RegisterTeltanex(parentVersion);
        }

        private void RegisterTeltanex(LedColourType parentVersion)
        {
            this.SetBaseColour(parentVersion, true);
            foreach (DirectoryStubLoader hLed in this.windowID.Values)
            {
                hLed.SetBaseColour(parentVersion, true);
            }
        }
        #endregion
        #endregion

        /// <summary>
        /// Per-meter child shown as a text box that starts at 0 with its LED off; incoming values
        /// are only written to the console.
        /// </summary>
        protected class DirectoryStubLoader : AssignerFunction
        {
            public DirectoryStubLoader(string urlList, AssignerRegularity cancelInitialized, int parentVersion, int childUrl)
                : base(urlList, cancelInitialized, parentVersion, childUrl, DisplayAs.TextBox, new IntValueEventArgs(0), InputValidity.Valid, OutputValidity.Valid, DisplayUnits.LEFT, LedColourType.Off, true)
            {
            }

            protected override void Input(ValueEventArgs e)
            {
                Console.WriteLine("MeterTestFunc {0} {1}", this.Id.Name, e);
            }
        }

        /// <summary>
        /// Fader whose initial value is the current period and whose input sets
        /// ProcessAndTestStream for all instances.
        /// </summary>
        protected class DriveTypeStubLoader : IntAssignerFunction
        {
            public DriveTypeStubLoader(string urlList, AssignerRegularity cancelInitialized, int parentVersion, int childUrl)
                : base(urlList, cancelInitialized, parentVersion, childUrl, DisplayAs.Fader, new IntValueEventArgs(ProcessAndTestStream), InputValidity.Valid, OutputValidity.Valid)
            {
            }

            public override void IntInput(IntValueEventArgs e)
            {
                ProcessAndTestStream = e.IntValue;
            }
        }
    }
}
