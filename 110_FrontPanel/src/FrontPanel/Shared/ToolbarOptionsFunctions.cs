/*
 * Holds two switch-following pieces. ToolbarOptionsOutlineAttribute is an on/off preference switch
 * labelled "FwAc" / "FollowActive" that notifies a SwitchFollowingSetup on each UpdateHardware
 * call. ContextEventArgsOutlineAttribute pairs a private assigner control with a private assigner
 * function. Switch input that reaches the function is handed to a SwitchFollowingBlock and then
 * sent on through the control. LED values displayed on the control are copied to the function's
 * displays and remembered. EditTextFile sends a follow state out through the control.
 */
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.FrontPanel.Shared.SwitchFollowing;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace FrontPanel.Shared
{
    #region ToolbarOptionsOutlineAttribute

    internal class ToolbarOptionsOutlineAttribute : BoolGenericFunction
    {
        #region Fields

        /// <summary>
        /// True here, so follow-active starts on, while the separate Follow switch starts off.
        /// </summary>
        private static readonly BoolValueEventArgs s_defaultOn = BoolValueEventArgs.True;

        private static readonly string[] s_categoryStringSet = new[] {"FwAc", "FollowActive"};
        private readonly SwitchFollowingSetup mSetup;

        #endregion //Fields

        #region Constructor

        /// <summary>
        /// mSetup is stored after SetFunctions and is read only by UpdateHardware.
        /// </summary>
        public ToolbarOptionsOutlineAttribute(string abbreviation, AssignerRegularity regularity, int regular, int pathOrder, SwitchFollowingSetup switchSetup)
            : base(s_defaultOn, false)
        {
            SetFunctions(
                new SwitchGenericAssignerFunction(abbreviation, regularity, regular, pathOrder, s_categoryStringSet, this),
                new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.UserPreference),
                new NoGenericGrouping(this));
            mSetup = switchSetup;
        }

        #endregion//Constructor

        protected override void UpdateHardware()
        {

            // The switch value is not passed; the setup is only told that the follow setup
            // changed.
            mSetup.FollowSetupChanged();
        }

    }

    #endregion

    #region ContextEventArgsOutlineAttribute

    /// <summary>
    /// Adapts one following switch between the assigner and a SwitchFollowingBlock. m_Control is
    /// the control end and m_Function is the function end, and each nested class reaches the other
    /// end through its m_ParentFunction reference.
    /// </summary>
    internal class ContextEventArgsOutlineAttribute
    {
        #region Nested Classes

        /// <summary>
        /// The control end of the adaptor, which keeps no state beyond its parent reference.
        /// </summary>
        private class ActionAttributeOutlineAttribute : AssignerControl
        {
            #region Fields

            private readonly ContextEventArgsOutlineAttribute m_ParentFunction;

            #endregion

            #region Constructor

            public ActionAttributeOutlineAttribute(string abbreviation, AssignerRegularity regularity, int regular, int pathOrder,
                ContextEventArgsOutlineAttribute parent)
                : base(abbreviation, regularity, regular, pathOrder)
            {
                m_ParentFunction = parent;
            }

            #endregion

            #region Methods

            /// <summary>
            /// An LED value is forwarded to the parent's function with SendToDisplays and stored in
            /// m_LastLedValue, which ProcessSwitchInput later passes to the block on Hold.
            /// </summary>
            public override void Display(ValueEventArgs e)
            {
                if (e is LedValueEventArgs led)
                {
                    m_ParentFunction.m_Function.SendToDisplays(led);
                    m_ParentFunction.StoreLedValue(led);
                }
                else
                {
                    // Any other value type is only traced as an error, so nothing is displayed or
                    // stored.
                    s_eventSource.TraceEvent(TraceEventType.Error, 0,"SwitchFollowingAdaptorControl Display() called but ValueEventArgs ({0}) isn't correct type ({1})", e.GetType(), typeof (LedValueEventArgs));
                }
            }

            public override void Prepare(PrepareEventArgs e)
            {
                // Prepare data is passed on to the parent's function, not handled here.
                HelperFunctions.PassOnPrepareData(e,m_ParentFunction.m_Function);
            }

            #endregion
        }

        /// <summary>
        /// The function end of the adaptor: a toggle that accepts only switch input, gives value
        /// output and has the single legend "SwitchFollow".
        /// </summary>
        private class ServerTableOutlineAttribute : AssignerFunction
        {
            #region Fields

            private static readonly string[] s_legendsMapAndlastLog = new[] { "SwitchFollow" };

            private readonly ContextEventArgsOutlineAttribute m_ParentFunction;

            #endregion

            #region Contructor

            public ServerTableOutlineAttribute(string abbreviation, AssignerRegularity regularity, int regular, int pathOrder,
                ContextEventArgsOutlineAttribute parent)
                : base(abbreviation, regularity, regular, pathOrder, DisplayAs.Toggle, null, InputValidity.SwitchOnly, OutputValidity.Value)
            {
                m_ParentFunction = parent;
                AddLegends(s_legendsMapAndlastLog);
            }

            #endregion

            #region Methods

            /// <summary>
            /// The parent processes the switch first, which may call into the block, and only after
            /// that is the same event sent through the parent's control.
            /// </summary>
            protected override void Input(ValueEventArgs e)
            {
                if (e is SwitchValueEventArgs switchv)
                {
                    m_ParentFunction.ProcessSwitchInput(switchv);
                    m_ParentFunction.m_Control.Send(switchv);
                }
                else
                {
                    // Non-switch input is traced and ignored, and nothing is sent through the
                    // control.
                    s_eventSource.TraceEvent(TraceEventType.Error, 0,
                        "SwitchFollowingAdaptorFunction.Input() called, but value is {0} not SwitchValueEventArgs", e.GetType());
                }
            }

            #endregion
        }

        #endregion


        #region Fields

        /// <summary>
        /// Shared by all instances and both nested classes for error tracing.
        /// </summary>
        private static readonly SeverityTraceSource s_eventSource = new SeverityTraceSource("SwitchFollowingAdaptor");
        /// <summary>
        /// Prefixed to the function's abbreviation. For an abbreviation of "P1" the function is
        /// named "Follow.P1", while the control is named "P1.FollowAdaptor.Control".
        /// </summary>
        public const string FunctionPrefix = "Follow.";
        private readonly FollowingSwitchType m_SwitchType;
        private readonly SwitchFollowingBlock m_Block;
        private readonly ActionAttributeOutlineAttribute m_Control;
        private readonly ServerTableOutlineAttribute m_Function;
        /// <summary>
        /// Stays null until the control first displays an LED value, so a Hold before that passes
        /// null to ProcessAdaptorPressInput.
        /// </summary>
        private LedValueEventArgs m_LastLedValue;

        #endregion

        /// <summary>
        /// Builds both ends, then assigns the control by id to a FunctionId made from the bare
        /// abbreviation, not the "Follow." name of m_Function. The assignment uses the Regular
        /// control location and the given function location.
        /// </summary>
        public ContextEventArgsOutlineAttribute(FollowingSwitchType switchType, string abbreviation, AssignerRegularity regularity, int regular, int pathOrder,
            AssignerFunctionLocation location, SwitchFollowingBlock block)
        {
            m_SwitchType = switchType;
            m_Block = block;
            m_Control = new ActionAttributeOutlineAttribute(
                abbreviation + ".FollowAdaptor.Control", regularity, regular, pathOrder, this);
            m_Function = new ServerTableOutlineAttribute(FunctionPrefix + abbreviation, regularity, regular, pathOrder, this);

            var newFunctionId = new FunctionId(abbreviation, regularity, regular, pathOrder);
            PRIRORA.AssignerLib.Assigner.TheAssigner.AssignById(m_Control.Id, AssignerControlLocation.Regular, newFunctionId, location);
        }
        /// <summary>
        /// Only Hold, LongOn and LongOff are acted on, and any other switch event type is ignored
        /// here, though Input still sends it through the control.
        /// </summary>
        private void ProcessSwitchInput(SwitchValueEventArgs e)
        {
            var switchEventType = e.SwitchValue;
            switch (switchEventType)
            {
                case SwitchEventType.Hold:
                case SwitchEventType.LongOn:
                case SwitchEventType.LongOff:
                    bool? followIsOn = null;

                    if (switchEventType == SwitchEventType.Hold)
                    {
                        // For Hold, the block works out the new follow state from the switch type
                        // and the last stored LED value.
                        followIsOn = m_Block.ProcessAdaptorPressInput(m_SwitchType, m_LastLedValue);
                    }
                    else
                    {
                        // For LongOn or LongOff the state follows directly: LongOn gives true and
                        // LongOff gives false.
                        followIsOn = switchEventType == SwitchEventType.LongOn;
                    }
                    TileSwitchValueEventArgs.TileInfo info = null;
                    // Tile info is passed on only when the event came from a tile; otherwise info
                    // stays null.
                    if (e is TileSwitchValueEventArgs tile)
                    {
                        info = tile.OriginatingTileInfo;
                    }
               
                    // The cast needs a non-null value, so a null returned by
                    // ProcessAdaptorPressInput would throw InvalidOperationException here.
                    m_Block.HandleSwitchInput(m_SwitchType,(bool)followIsOn , info);
                    break;
            }
        }
        private void StoreLedValue(LedValueEventArgs e) { m_LastLedValue = e; }

        /// <summary>
        /// With tile info this builds a tile event carrying the tile id, LongOn for true and
        /// LongOff for false. Without tile info it sends the plain On or Off switch value.
        /// </summary>
        public void EditTextFile(bool on, TileSwitchValueEventArgs.TileInfo originatingTileInfo)
        {
            ValueEventArgs evt;
            if (originatingTileInfo != null)
            {
                evt = new TileSwitchValueEventArgs(on ? SwitchEventType.LongOn : SwitchEventType.LongOff,
                               originatingTileInfo.TileId);
            }
            else
            {
                evt = on ? SwitchValueEventArgs.On : SwitchValueEventArgs.Off;
            }

            m_Control.Send(evt);
        }
    }
    #endregion
}
