using PRIRORA.NetworkTypes;
using System;
using System.Collections.Generic;
using PRIRORA.Severity;
using System.Diagnostics;

namespace PRIRORA.AssignerLib.Adaptors
{
    /// <summary>
    /// Makes a new LED switch function that mirrors an original one but shows a different base
    /// colour, which can be fixed or picked by trigger functions.
    /// </summary>
    public class BaseColourChangeSwitch
    {
        #region Local Types

        /// <summary>
        /// Assigned to the original function; it forwards that function's LED output and prepare
        /// data to the recoloured function.
        /// </summary>
        protected class BaseColourChangeSwitchControl : AssignerControl
        {
            readonly BaseColourChangeSwitch m_adaptor;

            public BaseColourChangeSwitchControl(string name, AssignerRegularity regularity, int regular, int index, BaseColourChangeSwitch adaptor) : base(name, regularity, regular, index)
            {
                m_adaptor = adaptor;
            }

            #region Implementation of AssignerControl

            public override void Display(ValueEventArgs e)
            {
                var ledValueEventArgs = e as LedValueEventArgs;
                if (ledValueEventArgs == null)
                {
                    // A non-LED value is logged and dropped rather than forwarded, so the
                    // recoloured function only ever receives LED values.
                    ss.TraceEvent(TraceEventType.Error, 0,
                                          "BaseColourChangeSwitch.Control Display() called but ValueEventArgs ({0}) isn't correct type ({1})",
                                          e.GetType(), typeof(LedValueEventArgs));
                    return;
                }
                m_adaptor.ControlDispayValueChanged(ledValueEventArgs);
            }

            public override void Prepare(PrepareEventArgs e)
            {
                // Records the original function's base colour so UpdateBaseColour can fall back to
                // it when no alternative colour was given.
                if (e.BaseColour != AdaptedFunctionColour)
                {
                    AdaptedFunctionColour = e.BaseColour;
                    // Only reset the output if we're not latched at a specified new colour
                    if( ! m_adaptor.m_alternativeBaseColour.HasValue)
                        m_adaptor.UpdateBaseColour();
                }
                // Prepare data is passed on to the recoloured function after the base colour has
                // been updated, with legends passed through only when none were supplied.
                HelperFunctions.PassOnPrepareData(e, m_adaptor.m_recolouredFunction, m_adaptor.PassLegendsThrough, false, true, true);
            }

            #endregion

            #region Public Properties

            public LedColourType AdaptedFunctionColour
            {
                get; private set;
            }
            #endregion
        }

        /// <summary>
        /// Watches one trigger function and asks for its colour while that function's LED status
        /// equals the target status.
        /// </summary>
        protected class AltColourTriggerControl : AssignerControl
        {
            public AltColourTriggerControl(string name, AssignerRegularity regularity, int regular, int index, BaseColourChangeSwitch adaptor, FunctionId triggerFunctionId, 
                LedColourType colourToApplyWhenActive, LedStatus ledStatusToTriggerColour) : base(name, regularity, regular, index)
            {
                m_adaptor = adaptor;
                m_colourToApplyWhenActive = colourToApplyWhenActive;
                m_ledStatusToTriggerColour = ledStatusToTriggerColour;
                // The trigger function is assigned as soon as the control is constructed, so a
                // trigger id that does not resolve fails during adaptor construction.
                Assigner.TheAssigner.AssignById(this, triggerFunctionId);
            }
            #region Implementation of AssignerControl

            public override void Display(ValueEventArgs e)
            {
                // Display values are ignored until Prepare has reported the trigger function as
                // constantly valid.
                if (m_outputValid)
                {
                    var le = e as LedValueEventArgs;
                    if (le != null)
                    {
                        // Any status other than the target one clears the request, so the base
                        // colour falls back.
                        SetColourToApply(le.LedStatus == m_ledStatusToTriggerColour ? m_colourToApplyWhenActive : (LedColourType?)null);
                    }
                    else
                        ss.TraceEvent(TraceEventType.Error, 0,
                                              "BaseColourChangeSwitch.AltColourTriggerControl Display() called but ValueEventArgs ({0}) isn't correct type ({1})",
                                              e.GetType(), typeof(LedValueEventArgs));
                }
            }

            public override void Prepare(PrepareEventArgs e)
            {
                // Losing constant validity clears the requested colour, so an invalid trigger
                // never holds the colour.
                m_outputValid = e.OutputValid == OutputValidity.OutputValid;
                if( ! m_outputValid)
                    SetColourToApply(null);
            }

            #endregion

            #region Public Properties

            public LedColourType? ColourToApply
            {
                get;
                private set;
            }
            #endregion

            #region Private Methods

            /// <summary>
            /// The base colour is only recomputed when the requested colour actually changes, which
            /// avoids redundant SetBaseColour calls.
            /// </summary>
            void SetColourToApply(LedColourType? colour)
            {
                if (colour != ColourToApply)
                {
                    ColourToApply = colour;
                    m_adaptor.UpdateBaseColour();
                }
            }

            #endregion

            #region Private Fields
            readonly BaseColourChangeSwitch m_adaptor;
            readonly LedColourType m_colourToApplyWhenActive;
            readonly LedStatus m_ledStatusToTriggerColour;
            private bool m_outputValid;
            #endregion
        }

        /// <summary>
        /// Pairs a trigger function with the colour to use and the LED status that selects it.
        /// </summary>
        public class LedFunctionAndColour
        {
            #region Constructors
            /// <summary>
            /// Constructs a <see cref="LedFunctionAndColour"/> object.
            /// </summary>
            /// <param name="functionId">The functionId of the requesting LED function to evaluate</param>
            /// <param name="colourToApply">The new base colour to use when this LED is targeted</param>
            /// <param name="targetLedStatus">The status of the LED which will trigger the colour selection.  <see cref="LedStatus.On"/> used as default if not specified.</param>
            public LedFunctionAndColour(FunctionId functionId, LedColourType colourToApply, LedStatus targetLedStatus = LedStatus.On)
            {
                m_functionId = functionId;
                m_colourToApply = colourToApply;
                m_ledStatus = targetLedStatus;
            }
            #endregion

            #region Public Properties

            /// <summary>
            /// Gets the functionId of the requesting LED function
            /// </summary>
            public FunctionId FunctionId
            {
                get {
                    return m_functionId;
                }
            }

            /// <summary>
            /// Gets the new base colour to use when this LED is targeted
            /// </summary>
            public LedColourType ColourToApply
            {
                get
                {
                    return m_colourToApply;
                }
            }

            /// <summary>
            /// Gets the status of the LED which will trigger the colour selection.  <see cref="LedStatus.On"/> used as default.
            /// </summary>
            public LedStatus TargetLedStatus
            {
                get
                {
                    return m_ledStatus;
                }
            }
            #endregion

            #region Private Fields
            readonly FunctionId m_functionId;
            readonly LedColourType m_colourToApply;
            readonly LedStatus m_ledStatus;
            #endregion
        }


        #endregion

        #region Constructor functions
        public BaseColourChangeSwitch(string originalFunctionName, AssignerRegularity originalFunctionRegularity,
            Int32 originalFunctionRegular, Int32 originalFunctionIndex, string recolouredSwitchFunctionName,
            LedColourType newBaseColour, String[] baseColourChangeSwitchFunctionLegends = null) :
            this(new FunctionId(originalFunctionName, originalFunctionRegularity, originalFunctionRegular, originalFunctionIndex),
                  recolouredSwitchFunctionName, newBaseColour, baseColourChangeSwitchFunctionLegends)
        {
            // Do nothing
        }

        /// <summary>
        /// Constructs a <see cref="BaseColourChangeSwitch"/>
        /// </summary>
        /// <param name="originalFunctionId">The original LED switch function Id that is to undergo the colour coding for condition states</param>
        /// <param name="recolouredSwitchFunctionName">The new LED switch function to be remapped to the same capabilities as the original function</param>
        /// <param name="newBaseColour">The new base colour to apply to the modified function</param>
        /// <param name="baseColourChangeSwitchFunctionLegends">
        /// The optional legends to apply to the derived function (derived entirely from the function being changed colour if not specified,
        /// in which case <see cref="BaseColourChangeSwitch"/>.<see cref="BaseColourChangeSwitch.PassLegendsThrough" /> will be true).
        /// </param>
        public BaseColourChangeSwitch(FunctionId originalFunctionId, string recolouredSwitchFunctionName, LedColourType newBaseColour, String[] baseColourChangeSwitchFunctionLegends = null) :
            this(originalFunctionId, recolouredSwitchFunctionName, (LedFunctionAndColour[])null, newBaseColour, baseColourChangeSwitchFunctionLegends)
        {
            // Do nothing
        }

        public BaseColourChangeSwitch(string originalFunctionName, AssignerRegularity originalFunctionRegularity,
            Int32 originalFunctionRegular, Int32 originalFunctionIndex, string recolouredSwitchFunctionName,
            LedFunctionAndColour[] altColourTriggerFunctions, LedColourType? defaultNewBaseColour = null, String[] baseColourChangeSwitchFunctionLegends = null,
            AssignerRegularity? recolouredSwitchFunctionRegularity = null, Int32? recolouredSwitchFunctionRegular = null, Int32? recolouredSwitchFunctionIndex = null) :
            this(new FunctionId(originalFunctionName, originalFunctionRegularity, originalFunctionRegular, originalFunctionIndex),
                  recolouredSwitchFunctionName, altColourTriggerFunctions, defaultNewBaseColour, baseColourChangeSwitchFunctionLegends,
                  recolouredSwitchFunctionRegularity, recolouredSwitchFunctionRegular, recolouredSwitchFunctionIndex)
        {
            // Do nothing
        }

        /// <summary>
        /// Constructs a <see cref="BaseColourChangeSwitch"/>
        /// </summary>
        /// <param name="originalFunctionId">The original LED switch function Id that is to undergo the colour coding for condition states</param>
        /// <param name="recolouredSwitchFunctionName">The new LED switch function to be remapped to the same capabilities as the original function</param>
        /// <param name="defaultNewBaseColour">The new default base colour to apply to the modified function</param>
        /// <param name="baseColourChangeSwitchFunctionLegends">
        /// The optional legends to apply to the derived function (derived entirely from the function being changed colour if not specified,
        /// in which case <see cref="BaseColourChangeSwitch"/>.<see cref="BaseColourChangeSwitch.PassLegendsThrough" /> will be true).
        /// </param>
        /// <param name="altColourTriggerFunctions">An array of pairs of <see cref="FunctionId"/> and <see cref="LedColourType"/> objects that act as triggers 
        /// of colour when the <see cref="FunctionId"/> is triggered to the given LedColourType OR specify use of the default colour given above</param>
        /// <param name="recolouredSwitchFunctionRegularity">Optional, see <paramref name="recolouredSwitchFunctionName"/></param>
        /// <param name="recolouredSwitchFunctionRegular">Optional, see <paramref name="recolouredSwitchFunctionName"/></param>
        /// <param name="recolouredSwitchFunctionIndex">Optional, see <paramref name="recolouredSwitchFunctionName"/></param>
        public BaseColourChangeSwitch(FunctionId originalFunctionId, string recolouredSwitchFunctionName, 
            LedFunctionAndColour[] altColourTriggerFunctions, LedColourType? defaultNewBaseColour = null, String[] baseColourChangeSwitchFunctionLegends = null,
            AssignerRegularity? recolouredSwitchFunctionRegularity = null, Int32? recolouredSwitchFunctionRegular = null, Int32? recolouredSwitchFunctionIndex = null)
        {
            // Create new LED switch function: Controls *new* LED switch function and outputs to displays the actual LED desired (Will assert if this function already exists)
            var assigner = Assigner.TheAssigner;

            // A null legends array means no legends were supplied, so legends are passed through
            // from the original function; this must be decided before the default is substituted.
            PassLegendsThrough = baseColourChangeSwitchFunctionLegends == null;

            baseColourChangeSwitchFunctionLegends = baseColourChangeSwitchFunctionLegends ?? m_defaultLegends;

            // When this is set it overrides the original function's colour as the fallback, and
            // Prepare stops resetting the output on colour changes.
            m_alternativeBaseColour = defaultNewBaseColour;

            // Use original function name and regular, index and regularity (overwrite from original as necessary)
            AssignerRegularity newAssignerRegularity = recolouredSwitchFunctionRegularity ?? originalFunctionId.Regularity;
            // Any of regularity, regular or index that is not given is copied from the original
            // function.
            Int32 newAssignerRegular = recolouredSwitchFunctionRegular ?? originalFunctionId.Regular;
            Int32 newAssignerIndex = recolouredSwitchFunctionIndex ?? originalFunctionId.Index;

            // The control name is derived from the new function name, so two adaptors with the
            // same function name would produce a clashing control name.
            var newControlName = recolouredSwitchFunctionName + "BaseColourChangeSwitchControl";
            m_recolouredControl = new BaseColourChangeSwitchControl(newControlName, newAssignerRegularity, newAssignerRegular, newAssignerIndex, this);
            // With no default colour, the function starts with default(LedColourType) until the
            // first Prepare supplies the original function's colour.
            m_recolouredFunction = new BaseColourChangeSwitchFunction(recolouredSwitchFunctionName, newAssignerRegularity, newAssignerRegular, newAssignerIndex, this, baseColourChangeSwitchFunctionLegends,
                                                             m_alternativeBaseColour.GetValueOrDefault());
            // The recoloured function is created before the original is assigned, because Prepare
            // and Display on the control use it.
            assigner.AssignById(m_recolouredControl, originalFunctionId);

            // If none, return immediately
            if (altColourTriggerFunctions == null)
                return;

            // Store pairs in list
            m_altColourTriggerControls = new List<AltColourTriggerControl>(altColourTriggerFunctions.Length);

            // The list order is the priority order: the first trigger that is requesting a colour
            // wins in UpdateBaseColour.
            foreach (var pair in altColourTriggerFunctions)
            {
                var funcId = pair.FunctionId;
                // The trigger control name includes the recoloured function id and the target
                // status, so one function can trigger several adaptors or statuses without a name
                // clash.
                var newAltControlName = funcId.Name + ".TriggerControl(" + m_recolouredFunction.Id + ")." + pair.TargetLedStatus;

                m_altColourTriggerControls.Add(new AltColourTriggerControl(newAltControlName, funcId.Regularity, funcId.Regular, funcId.Index, this, funcId,
                    pair.ColourToApply, pair.TargetLedStatus));
            }
        }
        #endregion
        #region Public Properties

        public bool PassLegendsThrough { get; }

        public AssignerFunction ColourChangeAssignerFunction => m_recolouredFunction; 

        #endregion

        #region Callbacks
        /// <summary>
        /// Called by the <see cref="BaseColourChangeSwitch.BaseColourChangeSwitchControl"/> handling the original function to be colour remapped.
        /// </summary>
        /// <param name="ledValueEventArgs"></param>
        protected void ControlDispayValueChanged(LedValueEventArgs ledValueEventArgs)
        {
            // Merely pass through
            m_recolouredFunction.SendToDisplays(ledValueEventArgs);
        }

        /// <summary>
        /// The precedence is: the first active trigger, then the fixed alternative colour, then the
        /// original function's colour.
        /// </summary>
        void UpdateBaseColour()
        {
            var newColour = m_alternativeBaseColour ?? m_recolouredControl.AdaptedFunctionColour;

            if (m_altColourTriggerControls != null)
            {
                foreach (var altControl in m_altColourTriggerControls)
                {
                    if (altControl.ColourToApply.HasValue)
                    {
                        newColour = altControl.ColourToApply.Value;
                        break;
                    }
                }
            }

            m_recolouredFunction.SetBaseColour(newColour);
        }

        #endregion

        #region Private Fields
        /// <summary>
        /// This allows you to pass legends through from the original Led to the new one
        /// </summary>
        static readonly String[] m_defaultLegends = new String[]{"----"};

        private static readonly SeverityTraceSource ss = new SeverityTraceSource("BaseColourChangeSwitch");
        readonly BaseColourChangeSwitchControl m_recolouredControl;
        readonly BaseColourChangeSwitchFunction m_recolouredFunction;
        readonly List<AltColourTriggerControl> m_altColourTriggerControls;
        readonly LedColourType? m_alternativeBaseColour;
        #endregion

        #region Local types
        protected class BaseColourChangeSwitchFunction : AssignerFunction
        {
            public const int ShortLegendLength = 4;

            public BaseColourChangeSwitchFunction(string functionToCreateName, AssignerRegularity functionToCreateRegularity, Int32 functionToCreateRegular, Int32 functionToCreateIndex, BaseColourChangeSwitch adaptor, string[] legends, LedColourType baseColour) : base(
                functionToCreateName, functionToCreateRegularity, functionToCreateRegular, functionToCreateIndex, DisplayAs.DisplayAsSwitch, displayUnits: DisplayUnits.DisplayUnitsUnknown, 
                outputValid: OutputValidity.OutputValid, baseColour: baseColour, addFunction: true)
            {
                m_adaptor = adaptor;
                AddLegends(legends);
            }
            protected internal override void Input(ValueEventArgs e)
            {
                ss.TraceEvent(TraceEventType.Verbose, 0,
                                       "Adaptor sending {0} to underlying function via control", e);
                // Input pressed on the recoloured function is sent back to the original function
                // through the control assigned to it.
                m_adaptor.m_recolouredControl.Send(e);
            }
            readonly BaseColourChangeSwitch m_adaptor;
        }
        #endregion
    }
}
