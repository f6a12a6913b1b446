/*
 * Defines assigner-backed functions for switch following, query state and query or show mode.
 * FollowActiveFunction and FollowFunction are boolean switch functions saved in the showfile, and
 * each hardware update is reported to a shared SwitchFollowingSetup. SwitchFollowingAdaptor pairs
 * a private control and a private function. Switch input reaching the function is turned into a
 * state for SwitchFollowingBlock and then passed on through the control. LED values reaching the
 * control are forwarded to the function's displays and kept for the next Trigger.
 * QueryModeFunction and ShowModeFunction clear any query on QueryManager, then push their enum
 * value for a path and its dry form.
 */
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.FrontPanel.Shared.Options;
using PRIRORA.FrontPanel.Shared.Query;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.VirtualKeyboard;

#region AssignerGroups
namespace PRIRORA.FrontPanel.Shared.Assigners
{
    /// <summary>
    /// Boolean switch function that starts True and is saved as a showfile member; its hardware
    /// update only notifies the follow setup.
    /// </summary>
    internal class FollowActiveFunction : BoolGenericFunction
    {
        private static readonly BoolValueEventArgs defaultValue = BoolValueEventArgs.True;
        private static readonly string[] legends = { "FwAc", "FollowActive" };
        private readonly SwitchFollowing.SwitchFollowingSetup followSetup;
        public FollowActiveFunction(string name
            , AssignerRegularity regularity
            , int index
            , int subIndex
            , SwitchFollowing.SwitchFollowingSetup setup)
            : base(defaultValue, false)
        {
            // Wires a switch-style assigner function with the legends above, showfile storage as a
            // member item and no grouping, each part given this instance as its owner.
            SetFunctions(new SwitchGenericAssignerFunction(name
                                                        , regularity
                                                        , index
                                                        , subIndex
                                                        , legends
                                                        , this)
                      , new ShowfileStorageGenericStorage(this
                                                        , GenericStorageProjectItemType.Member)
                      , new NoGenericGrouping(this));
            followSetup = setup;
        }
        /// <summary>
        /// No hardware is driven here; the change is reported to the follow setup.
        /// </summary>
        protected override void UpdateHardware()
        {
            followSetup.FollowSetupChanged();
        }
    }

    /// <summary>
    /// Puts a pair of assigner objects between an existing function and SwitchFollowingBlock so
    /// that switch presses and LED state for that function pass through the following logic.
    /// </summary>
    internal class SwitchFollowingAdaptor
    {
        private static readonly SeverityTraceSource trace =
            new SeverityTraceSource("SwitchFollowingAdaptor");
        /// <summary>
        /// The adaptor's own function is named with this prefix, e.g. name "Gain" gives
        /// "Follow.Gain", while its control is named "Gain.FollowAdaptor.Control".
        /// </summary>
        public const string FunctionNamePrefix = "Follow.";
        private readonly SwitchFollowing.FollowingSwitchType switchType;
        private readonly SwitchFollowing.SwitchFollowingBlock followingBlock;
        private readonly SwitchFollowingAdaptorControl control;
        private readonly SwitchFollowingAdaptorFunction function;
        /// <summary>
        /// Null until the control first receives an LED value; it is passed to the block on each
        /// Trigger so the block can decide the new state from the current LED.
        /// </summary>
        private LedValueEventArgs lastLedValue;
        /// <summary>
        /// Builds the control and function, then assigns the control, at the middle control
        /// location, to the function found by the given name, regularity, index and subindex at the
        /// given function location.
        /// </summary>
        public SwitchFollowingAdaptor(SwitchFollowing.FollowingSwitchType switchType
            , string name
            , AssignerRegularity regularity
            , int index
            , int subIndex
            , AssignerFunctionLocation location
            , SwitchFollowing.SwitchFollowingBlock followingBlock)
        {
            this.switchType = switchType;
            this.followingBlock = followingBlock;
            this.control = new SwitchFollowingAdaptorControl(name + ".FollowAdaptor.Control"
                                                            , regularity
                                                            , index
                                                            , subIndex
                                                            , this);
            this.function = new SwitchFollowingAdaptorFunction(FunctionNamePrefix + name
                                                                , regularity
                                                                , index
                                                                , subIndex
                                                                , this);
            // Built from the unprefixed name, so it identifies the function being followed and not
            // this adaptor's "Follow." function.
            FunctionId id = new FunctionId(name, regularity, index, subIndex);
            Assigner.TheAssigner.AssignById(this.control.Id
                                                , AssignerControlLocation.Middle
                                                , id
                                                , location);
        }
        /// <summary>
        /// Turns a switch event into an on/off state and hands it to the block. On Trigger the
        /// block chooses the state from the switch type and the last LED value. FingerDown gives
        /// true and FingerUp gives false. Any other event type returns without reaching the block.
        /// </summary>
        private void ProcessSwitchInput(SwitchValueEventArgs switchValue)
        {
            bool state;
            switch(switchValue.SwitchValue)
            {
                case SwitchEventType.Trigger:
                    state = followingBlock.ProcessAdaptorPressInput(switchType, lastLedValue);
                    break;

                case SwitchEventType.FingerDown:
                case SwitchEventType.FingerUp:
                    state = switchValue.SwitchValue == SwitchEventType.FingerDown;
                    break;

                default:
                    return;
            }

            // Stays null for plain switch events; only tile events carry the originating tile,
            // which the block can later pass back to SendSwitchState.
            TileSwitchValueEventArgs.TileInfo tileInfo = null;
            var tileSwitchValue = switchValue as TileSwitchValueEventArgs;
            if (tileSwitchValue != null)
            {
                tileInfo = tileSwitchValue.OriginatingTileInfo;
            }
            followingBlock.HandleSwitchInput(switchType, state, tileInfo);
        }
        private void StoreLedValue(LedValueEventArgs ledValue)
        {
            lastLedValue = ledValue;
        }
        /// <summary>
        /// Sends a switch state through the control. With tile info, e.g. on = true, it sends a
        /// FingerDown tile event carrying that tile's id. Without tile info it sends the shared On
        /// or Off switch value.
        /// </summary>
        public void SendSwitchState(bool on, TileSwitchValueEventArgs.TileInfo tileInfo)
        {
            ValueEventArgs temp;
            if (tileInfo != null)
            {
                temp = new TileSwitchValueEventArgs(on ? SwitchEventType.FingerDown : SwitchEventType.FingerUp
                    , tileInfo.TileId);
            }
            else
            {
                temp = on ? (ValueEventArgs)SwitchValueEventArgs.On : (ValueEventArgs)SwitchValueEventArgs.Off;
            }
            control.Send(temp);
        }

        /// <summary>
        /// Assigned to the followed function, so that function's LED output arrives here through
        /// Display.
        /// </summary>
        private class SwitchFollowingAdaptorControl : AssignerControl
        {
            private SwitchFollowingAdaptor adaptor;
            public SwitchFollowingAdaptorControl(string name
                , AssignerRegularity regularity
                , int index
                , int subIndex
                , SwitchFollowingAdaptor owner)
                : base(name
                        , regularity
                        , index
                        , subIndex)
            {
                adaptor = owner;
            }
            /// <summary>
            /// Values that are not LED values are traced as errors and dropped. An LED value is
            /// first shown on the adaptor function's displays and then stored for the next Trigger
            /// in ProcessSwitchInput.
            /// </summary>
            public override void Display(ValueEventArgs e)
            {
                LedValueEventArgs ledValue = e as LedValueEventArgs;
                if (ledValue == null)
                {
                    trace.TraceEvent(TraceEventType.Error
                                                , 0
                                                , "SwitchFollowingAdaptorControl Display() called but ValueEventArgs ({0}) isn't correct type ({1})"
                                                , e.GetType()
                                                , typeof(LedValueEventArgs));
                    return;
                }

                adaptor.function.SendToDisplays(ledValue);
                adaptor.StoreLedValue(ledValue);
            }
            /// <summary>
            /// Hands the prepare data on to the adaptor's own function, so the function and this
            /// control are prepared together.
            /// </summary>
            public override void Prepare(PrepareEventArgs e)
            {
                e.PassOnPrepareData(adaptor.function, true, true, true, true);
            }
        }
        /// <summary>
        /// Function through which switch input for following arrives, shown as a binary integer
        /// limited to 0 or 1 with a red LED.
        /// </summary>
        private class SwitchFollowingAdaptorFunction : AssignerFunction
        {
            private static readonly string[] legends = { "SwitchFollow" };
            private readonly SwitchFollowingAdaptor adaptor;
            public SwitchFollowingAdaptorFunction(string name
                , AssignerRegularity regularity
                , int index
                , int subIndex
                , SwitchFollowingAdaptor owner)
                : base(name
                        , regularity
                        , index
                        , subIndex
                        , DisplayAs.NumberInt
                        , null
                        , InputValidity.OnlyIntegers
                        , OutputValidity.Integer0Or1
                        , DisplayUnits.Binary
                        , LedColourType.Red
                        , true)
            {
                adaptor = owner;
                AddLegends(legends);
            }
            /// <summary>
            /// Non-switch values are traced and ignored. The block handles the state first, and
            /// then the same switch value is sent on through the control, so the followed function
            /// still gets the original press.
            /// </summary>
            protected override void Input(ValueEventArgs e)
            {
                SwitchValueEventArgs switchValue = e as SwitchValueEventArgs;
                if (switchValue == null)
                {
                    trace.TraceEvent(TraceEventType.Error
                                                , 0
                                                , "SwitchFollowingAdaptorFunction.Input() called, but value is {0} not SwitchValueEventArgs"
                                                , e.GetType());
                    return;
                }

                adaptor.ProcessSwitchInput(switchValue);
                adaptor.control.Send(switchValue);
            }
        }
    }

    /// <summary>
    /// Same as FollowActiveFunction apart from its legends and a default of False.
    /// </summary>
    internal class FollowFunction : BoolGenericFunction
    {
        private static readonly BoolValueEventArgs defaultValue = BoolValueEventArgs.False;
        private static readonly string[] legends = { "Flw", "Follow" };
        private readonly SwitchFollowing.SwitchFollowingSetup followSetup;
        public FollowFunction(string name
            , AssignerRegularity regularity
            , int index
            , int subIndex
            , SwitchFollowing.SwitchFollowingSetup setup)
            : base(defaultValue, false)
        {
            SetFunctions(new SwitchGenericAssignerFunction(name
                                                        , regularity
                                                        , index
                                                        , subIndex
                                                        , legends
                                                        , this)
                      , new ShowfileStorageGenericStorage(this
                                                        , GenericStorageProjectItemType.Member)
                      , new NoGenericGrouping(this));
            followSetup = setup;
        }
        protected override void UpdateHardware()
        {
            followSetup.FollowSetupChanged();
        }
    }

    /// <summary>
    /// Text function that starts with the given text, has no storage, so its value is not saved in
    /// the showfile, and has no grouping.
    /// </summary>
    internal class QueryStateFunction : TextGenericFunction
    {
        public QueryStateFunction(string name
            , AssignerRegularity regularity
            , int index
            , int subIndex
            , string initialText)
            : base(new TextValueEventArgs(initialText))
        {
            SetFunctions(new TextGenericAssignerFunction(name
                                                        , regularity
                                                        , index
                                                        , subIndex
                                                        , new[] { "QryS", "Query State" }
                                                        , this)
                        , new NoGenericStorage(this)
                        , new NoGenericGrouping(this));
        }
        /// <summary>
        /// Changing the text drives no hardware.
        /// </summary>
        protected override void UpdateHardware()
        {
        }
    }
}
#endregion

#region ButtonFunctions
namespace PRIRORA.FrontPanel.Shared.Assigners
{
    /// <summary>
    /// Enum function shown as a button and saved in the showfile; it applies the selected query
    /// mode to the path regularity given at construction.
    /// </summary>
    internal class QueryModeFunction : EnumGenericFunction<QueryMode>
    {
        private AssignerRegularity pathType;

        public QueryModeFunction(string name
            , AssignerRegularity regularity
            , int index
            , int subIndex
            , EnumValueEventArgs<QueryMode> initialValue
            , AssignerRegularity path)
            : base(initialValue, null, false)
        {
            PathType = path;
            SetFunctions(new EnumGenericAssignerFunction<QueryMode>(name
                                                                    , regularity
                                                                    , index
                                                                    , subIndex
                                                                    , new[] { "Mode", "Query Mode" }
                                                                    , this
                                                                    , DisplayAs.Button)
                        , new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.Member)
                        , new NoGenericGrouping(this));
        }

        /// <summary>
        /// Set only in the constructor.
        /// </summary>
        public AssignerRegularity PathType
        {
            get { return pathType; }
            private set
            {
                pathType
                    = value;
            }
        }

        /// <summary>
        /// Clears any active query, then sets the same mode for the path and for its dry form.
        /// </summary>
        protected override void UpdateHardware()
        {
            // The dry form is taken here for every call; unlike ShowModeFunction, no HasDryPaths
            // check is made before it is set.
            AssignerRegularity temp = PathType.ToDry();

            Singleton<QueryManager>.Instance.Unquery();
            Singleton<QueryManager>.Instance.SetQueryMode(PathType, CurrentEnumValue.EnumValue);
            Singleton<QueryManager>.Instance.SetQueryMode(temp, CurrentEnumValue.EnumValue);
        }
    }

    /// <summary>
    /// Enum function shown as a button and saved in the showfile; it applies the selected show mode
    /// to the path regularity given at construction.
    /// </summary>
    internal class ShowModeFunction : EnumGenericFunction<ShowMode>
    {
        private AssignerRegularity pathType;

        public ShowModeFunction(string name
            , AssignerRegularity regularity
            , int index
            , int subIndex
            , EnumValueEventArgs<ShowMode> initialValue
            , AssignerRegularity path)
            : base(initialValue, null, false)
        {
            PathType = path;
            SetFunctions(new EnumGenericAssignerFunction<ShowMode>(name
                                                                    , regularity
                                                                    , index
                                                                    , subIndex
                                                                    , new[] { "Mode", "Show Mode" }
                                                                    , this
                                                                    , DisplayAs.Button)
                        , new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.Member)
                        , new NoGenericGrouping(this));
        }

        /// <summary>
        /// Set only in the constructor.
        /// </summary>
        public AssignerRegularity PathType
        {
            get { return pathType; }
            private set
            {
                pathType
                    = value;
            }
        }

        /// <summary>
        /// Clears any active query before changing the show mode, so no query made under the old
        /// mode stays active.
        /// </summary>
        protected override void UpdateHardware()
        {
            Singleton<QueryManager>.Instance.Unquery();

            Singleton<QueryManager>.Instance.SetShowMode(PathType, CurrentEnumValue.EnumValue);

            // The dry form of the path gets the same show mode only when the options report dry
            // paths.
            if (Options.Options.HasDryPaths)
            {
                AssignerRegularity temp = PathType.ToDry();

                Singleton<QueryManager>.Instance.SetShowMode(temp, CurrentEnumValue.EnumValue);
            }
        }
    }
}
#endregion
