/*
 * Defines generic front-panel functions and a switch-following adaptor. Each bool, enum and text
 * function class calls SetFunctions with an assigner function carrying its legend strings, a
 * storage object and no grouping. Most of them push changes in UpdateHardware to a shared follow
 * setup, an FFT overlay manager or the query manager singleton. SwitchFollowingAdaptorControl sits
 * between an assigned function and a SwitchFollowingBlock. Switch input reaching its FunctionScope
 * is turned into a pressed state by the block and then forwarded through its ComponentConvertor.
 * LED output reaching the convertor is shown on the scope's displays and kept as the last value
 * for the next toggle press.
 */
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.FrontPanel.Shared.Query;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.FrontPanel.Shared.SwitchFollowing;
using PRIRORA.FrontPanel.Shared.FftOverlay;
using PRIRORA.GuiUtils;
using PRIRORA.UIConfig;


namespace PRIRORA.FrontPanel.Shared
{
    #region SwitchFollowing
    /// <summary>
    /// Bool function that starts on; any change of its value calls setup.FollowSetupChanged.
    /// </summary>
    class SwitchFollowingAdaptorFunction : BoolGenericFunction
    {
        static readonly string[] childOptions = new string[] { "FwAc", "FollowActive" };

        public SwitchFollowingAdaptorFunction(string uri, AssignerRegularity metadataRegularity, int metadataRegular, int metadataNumber, SwitchFollowingSetup setup)
            : base(True, false)
        {
            SetFunctions(
                new SwitchGenericAssignerFunction(uri, metadataRegularity, metadataRegular, metadataNumber, childOptions, this),
                new ShowfileStorageGenericStorage(this, default(GenericStorageProjectItemType)),
                 new NoGenericGrouping(this)
                );
            this.setup = setup;
        }
        private static readonly BoolValueEventArgs True = BoolValueEventArgs.True;

        readonly SwitchFollowingSetup setup;

        protected override void UpdateHardware()
        {
            setup.FollowSetupChanged();
        }
    }

    /// <summary>
    /// Counterpart of the adaptor function, but it starts off, using the "Flw"/"Follow" legends;
    /// changes also call setup.FollowSetupChanged.
    /// </summary>
    class SwitchFollowFunction : BoolGenericFunction
    {
        static readonly string[] childOptions = new string[] { "Flw", "Follow" };

        public SwitchFollowFunction(string uri, AssignerRegularity metadataRegularity, int metadataRegular, int metadataNumber, SwitchFollowingSetup setup)
            : base(False, false)
        {
            SetFunctions(
                new SwitchGenericAssignerFunction(uri, metadataRegularity, metadataRegular, metadataNumber, childOptions, this),
                new ShowfileStorageGenericStorage(this, default(GenericStorageProjectItemType)),
                 new NoGenericGrouping(this)
                );
            this.setup = setup;
        }
        private static readonly BoolValueEventArgs False = BoolValueEventArgs.False;

        readonly SwitchFollowingSetup setup;

        protected override void UpdateHardware()
        {
            setup.FollowSetupChanged();
        }
    }

    internal class SwitchFollowingAdaptorControl
    {
        readonly FunctionScope scope;
        readonly ComponentConvertor component;
        readonly FollowingSwitchType followingSwitchType;
        readonly SwitchFollowingBlock generator;
        LedValueEventArgs lastValue;
        static readonly SeverityTraceSource trace = new SeverityTraceSource("SwitchFollowingAdaptor");
        public const string FollowAreaPrefix = "Follow.";

        /// <summary>
        /// The suffix on the convertor's uri and the prefix on the scope's uri keep both names
        /// distinct from uri itself. The convertor is bound by id to the function identified by the
        /// original uri, regularity, id and num, so that function's output reaches
        /// ComponentConvertor.Display.
        /// </summary>
        public SwitchFollowingAdaptorControl(FollowingSwitchType type, string uri, AssignerRegularity regularity, int id, int num, AssignerFunctionLocation location, SwitchFollowingBlock generator)
        {
            followingSwitchType = type;
            this.generator = generator;
            component = new ComponentConvertor(uri + ".FollowAdaptor.Control", regularity, id, num, this);
            scope = new FunctionScope(FollowAreaPrefix + uri, regularity, id, num, this);

            FunctionId functionId = new FunctionId(uri, regularity, id, num);
            Assigner.TheAssigner.AssignById(component.Id, AssignerControlLocation.Input, functionId, location);
        }

        /// <summary>
        /// A plain Pressed event is a toggle, and the block decides the new state from the last LED
        /// value. PressedOn and PressedOff carry the state explicitly. Any other switch event
        /// leaves flag false, so HandleSwitchInput is not called.
        /// </summary>
        void ProcessSwitchInput(SwitchValueEventArgs SwitchValueEventArgs)
        {
            bool flag = false;
            bool? pressed = null;
            switch (SwitchValueEventArgs.SwitchValue)
            {
                case SwitchEventType.Pressed:
                    flag = true;
                    pressed = generator.ProcessAdaptorPressInput(followingSwitchType, lastValue);
                    break;
                case SwitchEventType.PressedOn:
                case SwitchEventType.PressedOff:
                    flag = true;
                    pressed = SwitchEventType.PressedOn == SwitchValueEventArgs.SwitchValue;
                    break;
            }

            if (flag)
            {
                // Tile info is forwarded only when the event came from a tile; otherwise the block
                // receives null.
                TileSwitchValueEventArgs.TileInfo originatingTileinfo = null;
                TileSwitchValueEventArgs tileSwitchValueEventArgs = SwitchValueEventArgs as TileSwitchValueEventArgs;
                if (tileSwitchValueEventArgs != null)
                {
                    originatingTileinfo = tileSwitchValueEventArgs.OriginatingTileInfo;
                }
                generator.HandleSwitchInput(followingSwitchType, pressed.Value, originatingTileinfo);
            }
        }

        /// <summary>
        /// Kept so that the next plain Pressed event can be resolved against the current LED state.
        /// </summary>
        void StoreLastValue(LedValueEventArgs ledValueEventArgs)
        {
            lastValue = ledValueEventArgs;
        }

        /// <summary>
        /// Sends an explicit on or off state to the assigned function. With tile info, a tile event
        /// carrying the tile id is built so the origin is preserved; without it, the shared On and
        /// Off instances are sent.
        /// </summary>
        public void SetSwitchState(bool value, TileSwitchValueEventArgs.TileInfo tileId)
        {
            ValueEventArgs valueEventArgs;
            if (tileId != null)
            {
                valueEventArgs = new TileSwitchValueEventArgs(value ? SwitchEventType.PressedOn : SwitchEventType.PressedOff, tileId.TileId);
            }
            else
            {
                valueEventArgs = value ? SwitchValueEventArgs.On : SwitchValueEventArgs.Off;
            }
            component.Send(valueEventArgs);
        }

        #region AssignerControl
        class ComponentConvertor : AssignerControl
        {
            public ComponentConvertor(string uri, AssignerRegularity regularity, int id, int num, SwitchFollowingAdaptorControl instance)
                : base(uri, regularity, id, num)
            {
                parent = instance;
            }

            /// <summary>
            /// Receives LED output from the assigned function. Any other value type is logged and
            /// dropped, and lastValue stays unchanged.
            /// </summary>
            public override void Display(ValueEventArgs ValueEventArgs)
            {
                if (!(ValueEventArgs is LedValueEventArgs ledValueEventArgs))
                {
                    trace.TraceEvent(TraceEventType.Error, 0, "SwitchFollowingAdaptorControl Display() called but ValueEventArgs ({0}) isn't correct type ({1})", new object[]
                    {
                        ValueEventArgs.GetType(),
                        typeof(LedValueEventArgs)
                    });
                    return;
                }
                // Displays are updated first and the value is stored afterwards, so lastValue
                // always matches what was last shown.
                parent.scope.SendToDisplays(ledValueEventArgs);
                parent.StoreLastValue(ledValueEventArgs);
            }

            public override void Prepare(PrepareEventArgs PrepareEventArgs)
            {
                HelperFunctions.PassOnPrepareData(PrepareEventArgs, parent.scope, true, true, true, true);
            }

            readonly SwitchFollowingAdaptorControl parent;
        }
        #endregion

        /// <summary>
        /// The function that panel switches actually operate on. It takes switch input, outputs LED
        /// data and carries the "SwitchFollow" legend.
        /// </summary>
        class FunctionScope : AssignerFunction
        {
            static readonly string[] outputMap = new string[] { "SwitchFollow" };

            public FunctionScope(string uri, AssignerRegularity metadataRegularity, int metadataRegular, int metadataNumber, SwitchFollowingAdaptorControl instance)
                : base(uri, metadataRegularity, metadataRegular, metadataNumber, DisplayAs.Switch, null, InputValidity.Switch, OutputValidity.LedData, DisplayUnits.None, default(LedColourType), true)
            {
                parent = instance;
                AddLegends(outputMap);
            }

            protected override void Input(ValueEventArgs ValueEventArgs)
            {
                if (!(ValueEventArgs is SwitchValueEventArgs switchValueEventArgs))
                {
                    trace.TraceEvent(TraceEventType.Error, 0, "SwitchFollowingAdaptorFunction.Input() called, but value is {0} not SwitchValueEventArgs", new object[]
                    {
                        ValueEventArgs.GetType()
                    });
                    return;
                }
                // The block handles the event before the raw event is forwarded to the real
                // function. For example, PressedOn from tile T first calls HandleSwitchInput(type,
                // true, T's info) and then sends the same PressedOn through the convertor.
                parent.ProcessSwitchInput(switchValueEventArgs);
                parent.component.Send(switchValueEventArgs);
            }

            readonly SwitchFollowingAdaptorControl parent;
        }
    }
    #endregion

    #region SelectInsert
    /// <summary>
    /// Bool function that starts on with a blue base colour; changes call
    /// manager.UpdateEnableFftOverlayFunction.
    /// </summary>
    class SelectInsertFollowsSelectionSettingsFunction : BoolGenericFunction
    {
        static readonly string[] childOptions = new[] { "En", "En Analyser", "Enable Analyser" };

        public SelectInsertFollowsSelectionSettingsFunction(string uri, AssignerRegularity metadataRegularity, int metadataRegular, int metadataNumber, FftOverlayManager manager)
            : base(True, false)
        {
            this.manager = manager;
            SetFunctions(
                new SwitchGenericAssignerFunction(uri, metadataRegularity, metadataRegular, metadataNumber, childOptions, this),
                new ShowfileStorageGenericStorage(this, default(GenericStorageProjectItemType)),
                 new NoGenericGrouping(this)
                );

            GenericAssignerFunction.SetBaseColour(LedColourType.Blue, true);
        }
        private static readonly BoolValueEventArgs True = BoolValueEventArgs.True;
        readonly FftOverlayManager manager;

        protected override void UpdateHardware()
        {
            manager.UpdateEnableFftOverlayFunction();
        }
    }
    #endregion

    #region ControlStreaming
    /// <summary>
    /// Enum function over QueryMode, stored in the showfile; changes are applied to the query
    /// manager for both the wet and dry path.
    /// </summary>
    class ControlStreamingFunction : EnumGenericFunction<QueryMode>
    {
        public ControlStreamingFunction(string uri, AssignerRegularity metadataRegularity, int metadataRegular, int metadataNumber,
            EnumValueEventArgs<QueryMode> currentEnumValue, AssignerRegularity pathType)
            : base(currentEnumValue, null, false)
        {
            PathType = pathType;
            SetFunctions(
                new EnumGenericAssignerFunction<QueryMode>(uri, metadataRegularity, metadataRegular, metadataNumber,
                new[] { "Mode", "Query Mode" }, this, DisplayAs.QueryMode),
                new ShowfileStorageGenericStorage(this, default(GenericStorageProjectItemType)),
                 new NoGenericGrouping(this)
                );
        }

        AssignerRegularity pathType;

        /// <summary>
        /// This is alsways the query location NOT 'dry' metadataRegularity
        /// </summary>
        public AssignerRegularity PathType
        {
            get
            {
                return pathType;
            }
            private set
            {
                pathType = value;
            }
        }

        /// <summary>
        /// Any current query is cleared before the mode is set. The mode is applied to PathType and
        /// to its dry counterpart, so mode M on path P results in SetQueryMode(P, M) followed by
        /// SetQueryMode(ToDry(P), M).
        /// </summary>
        protected override void UpdateHardware()
        {
            AssignerRegularity dryRegularity = AssignerRegularityHelper.ToDry(PathType);
            Singleton<QueryManager>.Instance.Unquery();
            Singleton<QueryManager>.Instance.SetQueryMode(PathType, CurrentEnumValue.EnumValue);
            Singleton<QueryManager>.Instance.SetQueryMode(dryRegularity, CurrentEnumValue.EnumValue);
        }
    }
    #endregion

    #region UserMetersControl
    /// <summary>
    /// Text function with NoGenericStorage and an empty UpdateHardware, so its value lives only in
    /// memory and is not written to the showfile or pushed anywhere.
    /// </summary>
    class UserMeterControlChannelFunction : TextGenericFunction
    {
        #region Construction and Destruction
        public UserMeterControlChannelFunction(string uri, AssignerRegularity metadataRegularity, int metadataRegular, int metadataNumber, string currentValue)
            : base(new TextValueEventArgs(currentValue), false)
        {
            SetFunctions(
                new TextGenericAssignerFunction(
                    uri, metadataRegularity, metadataRegular, metadataNumber,
                    new[] { "QryS", "Query State" }, this),
                new NoGenericStorage(this),
                new NoGenericGrouping(this)
            );
        }
        #endregion

        protected override void UpdateHardware()
        {
        }
    }
    #endregion

    #region Drive Info

    /// <summary>
    /// Bool function that starts on with a green base colour; changes call
    /// manager.UpdateFollowSelectedPathFunction.
    /// </summary>
    class DriveInfoWhenFollowingFunction : BoolGenericFunction
    {
        public DriveInfoWhenFollowingFunction(string uri, AssignerRegularity metadataRegularity, int metadataRegular, int metadataNumber, FftOverlayManager manager)
            : base(BoolValueEventArgs.True, false)
        {
            this.manager = manager;
            SetFunctions(
                new SwitchGenericAssignerFunction(uri, metadataRegularity, metadataRegular, metadataNumber, new[] { "AF", "An Follow Sel", "Analyser Follows Selected Path/FX Slot" }, this),
                new ShowfileStorageGenericStorage(this, default(GenericStorageProjectItemType)),
                 new NoGenericGrouping(  this)
                );
            GenericAssignerFunction.SetBaseColour(LedColourType.Green, true);
        }

        readonly FftOverlayManager manager;


        protected override void UpdateHardware()
        {
            manager.UpdateFollowSelectedPathFunction();
        }
    }

    #endregion

}
