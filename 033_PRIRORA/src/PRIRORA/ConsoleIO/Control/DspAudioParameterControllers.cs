/*
 * Resolves console addresses to DSP destination parameter control, and defines console controllers
 * for DSP audio parameters. Address lookup runs from the address to a DSP dest through the
 * DspIoRegistry singleton, then to a provider through one static registry shared by all lookups.
 * Most controllers are BoolParameterController subclasses that wrap a private generic function
 * with its legends, initial value and storage, grouping and linking attributes. Two types
 * coordinate masters and slaves: the family assigner shows the family that its active slaves agree
 * on, and the clip flag master shows whether any enabled slave is latched and can set or clear
 * them all.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using PRIRORA.DspIO;
using PRIRORA.Severity;
using PRIRORA.AssignerLib;
using PRIRORA.AssignerLib.Adaptors;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.SolraLor.GenericControl.GenericFunctions;
using PRIRORA.SolraLor.GenericControl.Grouping;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

#endregion

namespace PRIRORA.ConsoleIO.Control
{
	/// <summary>
	/// Turns an Address into the parameter control provider and index for the DSP dest at that
	/// address, or into the monitors and controllers that provider gives for it.
	/// </summary>
	public sealed class DspAudioParameterControllersLookup
	{
        #region Private class attributes

        /// <summary>
        /// Trace source for lookup failures, so unresolved addresses can be seen in traces without
        /// being treated as errors.
        /// </summary>
        private static readonly SeverityTraceSource m_severity = new SeverityTraceSource("ConsoleIO.Control.DspAudioParameterControllersLookup");

        /// <summary>
        /// Static, so providers registered here are visible to every lookup instance; keyed by the
        /// DSP dest object, not by address.
        /// </summary>
        private static readonly ParameterControlRegistry<IDspDest> m_dspDestParameterControlRegistry = new ParameterControlRegistry<IDspDest>();

		public static ParameterControlRegistry<IDspDest> DspDestParameterControlRegistry
		{
            get { return m_dspDestParameterControlRegistry; }
		}

		private readonly DspIoRegistry m_dspIoRegistry;
        
		#endregion
        
		public DspAudioParameterControllersLookup()
		{
            // Takes the registry singleton once at construction; all instances therefore read the
            // same dest table.
            m_dspIoRegistry = DspIoRegistry.Instance;
		}

        /// <summary>
        /// Returns null with the index left at 0 when the address is a source, maps to no dest, or
        /// its dest has no registered provider; otherwise returns the provider with the dest's
        /// index from GetByAddress, which the provider uses to select that dest's controls.
        /// </summary>
        public IProvidesParameterControl GetParameterControlProvider(Address address, out int parameterControlIndex)
        {
            // Set before any early return so the out value is defined on every failure path.
            parameterControlIndex = 0;

            if (address.IsSource)
            {
                m_severity.TraceEvent(TraceEventType.Information, 0, "Parameter control at sources is not supported ({0}).", address);
                return null;
            }

            int destIndex;
            var dspDest = m_dspIoRegistry.Dests.GetByAddress(address, out destIndex);
            if (dspDest == null)
            {
                m_severity.TraceEvent(TraceEventType.Information, 0, "{0} does not map to a valid DSP dest.", address);
                return null;
            }

            var parameterControlProvider = DspDestParameterControlRegistry.GetProvider(dspDest);
            if (parameterControlProvider == null)
            {
                // Logged at Verbose, unlike the two Information traces above.
                m_severity.TraceEvent(TraceEventType.Verbose, 0, "No parameter control is provided for {0}.", dspDest);
                return null;
            }

            parameterControlIndex = destIndex;
            return parameterControlProvider;
        }

		/// <summary>
		/// True means a provider was found, even when it returns no tuple; in that case the array
		/// stays null, so callers must check both the result and the array.
		/// </summary>
		public bool GetMonitorsAndControllers(Address address, out IMapsToParameter[] monitorsAndControllers)
		{
            monitorsAndControllers = null;

            int parameterControlIndex;
            var parameterControlProvider = GetParameterControlProvider(address, out parameterControlIndex);
            if (parameterControlProvider == null)
            {
                return false;
            }

            // Passes the dest index found by the lookup, not any value derived from the address
            // itself.
            var parameterTuple = parameterControlProvider.GetControllersAndMonitors(parameterControlIndex);
            if (parameterTuple != null)
            {
                monitorsAndControllers = parameterTuple.ToArray();
            }
            return true;
		}
	}

    /// <summary>
    /// Controller for the high gain sensitivity switch, starting from DefaultState (false); can
    /// also build a press-and-hold switch for the same function id.
    /// </summary>
    public sealed class HighGainSensitivityParameterController : BoolParameterController
    {
        public const bool DefaultState = false;

        public HighGainSensitivityParameterController(FunctionId functionId, AutoSection autoSection, string pressHoldFunctionName = null)
            : base(new HighGainSensitivityFunction(functionId, autoSection))
        {
            if (!string.IsNullOrEmpty(pressHoldFunctionName))
            {
                // The switch is not stored here; it is built only when a non-empty name is given,
                // from the same function id and that name.
                new PressHoldSwitch(functionId, pressHoldFunctionName, true, false);
            }
        }

        /// <summary>
        /// Recalled with snapshots, linked through LinkTo grouping and usable by action links.
        /// </summary>
        [ActionLinkable(true)]
        [Grouping("LinkTo")]
        [Storage("Snapshot")]
        private sealed class HighGainSensitivityFunction : BoolParameterControlBoolGenericFunction
        {
            public HighGainSensitivityFunction(FunctionId functionId, AutoSection autoSection)
                : base(functionId, s_legends, autoSection, DefaultState)
            {
            }

            /// <summary>
            /// Legends are listed from shortest to longest text.
            /// </summary>
            private static readonly string[] s_legends = { "High", "High Sens", "High Gain Sensitivity" };
        }
    }

    /// <summary>
    /// Controller for the high-pass filter in/out switch, starting false and stored in snapshots.
    /// </summary>
    public sealed class HpfInParameterController : BoolParameterController
    {
        public HpfInParameterController(FunctionId functionId, AutoSection autoSection) :
            base(new HpfInFunction(functionId, autoSection))
        {
        }

        [Storage("Snapshot")]
        [ActionLinkable(true)]
        [Grouping("LinkTo")]
        private sealed class HpfInFunction : BoolParameterControlBoolGenericFunction
        {
            public HpfInFunction(FunctionId functionId, AutoSection autoSection) : 
                base(functionId, s_legends, autoSection, false)
            {
            }

            /// <summary>
            /// A single legend padded with a trailing space to four characters, like the other
            /// short legends here.
            /// </summary>
            private static readonly string[] s_legends = { "HPF " };
        }
    }

    /// <summary>
    /// Output-only assigner that displays a Families value: slaves show the value pushed to them
    /// through UpdateValue, and masters show the value their active slaves agree on.
    /// </summary>
    public class IoParametersFamilyAssignerFunction : OutputOnlyAssignerFunction, IMasterSlaveGroupingComponent
    {
        #region Private Instance Fields

        /// <summary>
        /// Last value this function showed; masters read it from their slaves through
        /// LastKnownSlaveValues, and an inactive slave resets it.
        /// </summary>
        private Families m_lastDisplayedState;

        /// <summary>
        /// Set once through the grouping interface; masters subscribe to its SlavesChanged event
        /// when it is set.
        /// </summary>
        private IProvidesMasterSlaveGrouping m_masterSlaveGroupingProvider;
        #endregion

		private static readonly string[] s_legends = { "Fam ", "Family" };

        /// <summary>
        /// Sets legends and marks output valid, then a master computes its display from its slaves
        /// and a slave shows Unknown and refreshes its masters; a function whose regularity is
        /// neither master nor slave displays nothing here.
        /// </summary>
        public IoParametersFamilyAssignerFunction(FunctionId functionId)
            : 
            base(functionId, DisplayAs.DisplayAsEnum, null)
        {
            ReplaceLegends(s_legends, true);
            // Runs through the sealed override below, so a slave whose active state flips here
            // also updates its masters.
            SetOutputValidity(OutputValidity.OutputValid);
            
            if (IsMaster)
            {
                HandleOutputValidityChanged();
            }
            else if (IsSlave)
            {
                SetDisplayedState(Families.Unknown);
            }
        }

        /// <summary>
        /// Ignored on masters, whose displayed value always comes from their slaves.
        /// </summary>
        public void UpdateValue(Families value)
        {
            if (IsSlave)
            {
                SetDisplayedState(value);
            }
        }

        #region Private Properties

        private Families LastDisplayedState
        {
            get { return m_lastDisplayedState; }
            set { m_lastDisplayedState = value; }
        }

        /// <summary>
        /// A function counts as active only while its output is marked valid.
        /// </summary>
        private bool IsActive
        {
            get { return OutputValid == OutputValidity.OutputValid; }
        }

        #endregion

        /// <summary>
        /// Returns false with no other effect when the base refuses the change. For a slave, it
        /// clears the remembered value on becoming inactive and notifies masters only when the
        /// active state flips, so going from valid to valid again does not make masters recompute.
        /// </summary>
        public sealed override bool SetOutputValidity(OutputValidity validity, bool prepareAgain = true)
        {
            bool wasValid = IsActive;
            if (!base.SetOutputValidity(validity, prepareAgain))
            {
                return false;
            }

            if (IsSlave)
            {
                var isActive = IsActive;
                if (!isActive) // We become inactive
                {
                    // Forget what we displayed while active
                    LastDisplayedState = 0;
                }
                // Did our state change?
                if (wasValid != isActive)
                {
                    // The masters should update their displayed state
                    UpdateMasters();
                }
            }
            return true;
        }

        #region IMasterSlaveGroupingComponent Implementation

        IProvidesMasterSlaveGrouping IMasterSlaveGroupingComponent.MasterSlaveGroupingProvider
        {
            get { return m_masterSlaveGroupingProvider; }
            // Asserts that the provider is set only once; only masters subscribe to slave changes,
            // because slaves push to masters themselves.
            set
            {
                PriroraAssert.Assert(m_masterSlaveGroupingProvider == null,
                    "LocalOwnershipActionAssignerFunction.MasterSlaveGroupingProvider set more than once");
                m_masterSlaveGroupingProvider = value;
                if (IsMaster)
                {
                    m_masterSlaveGroupingProvider.SlavesChanged += OnSlavesChanged;
                }
            }
        }

        #endregion

        #region Private Properties

        private AssignerRegularity Regularity
        {
            get { return Id.Regularity; }
        }

        private bool IsMaster
        {
            get { return Regularity.IsMasterRegularity(); }
        }

        /// <summary>
        /// Builds a new array on each read from slaves that are active and whose last value is not
        /// Unknown; inactive slaves are skipped whatever they last showed.
        /// </summary>
        private Families[] LastKnownSlaveValues
        {
            get
            {
                List<Families> lastKnownSlaveValues = new List<Families>();
                var slaves = this.GetSlaves<IoParametersFamilyAssignerFunction>();
                foreach (var slave in slaves)
                {
                    if (slave.IsActive && slave.LastDisplayedState != Families.Unknown)
                    {
                        lastKnownSlaveValues.Add(slave.LastDisplayedState);
                    }
                }
                return lastKnownSlaveValues.ToArray();
            }
        }

        #endregion

        #region Masters Codepath

        /// <summary>
        /// Master path: computes the combined value, remembers it and sends it to the displays.
        /// </summary>
        private void HandleOutputValidityChanged()
        {
            Families result = DetermineValueFromMasterState();
            // Set ourself
            LastDisplayedState = result;
            this.SendToDisplays(EnumValueEventArgs<Families>.GetEnumValueEventArgs(result));
        }

        /// <summary>
        /// Unknown when no slave contributes or when contributing slaves differ; for example active
        /// slaves showing A and A give A, while A and B give Unknown, and an inactive slave showing
        /// B changes nothing.
        /// </summary>
        private Families DetermineValueFromMasterState()
        {
            var slaveStates = LastKnownSlaveValues;
            if (slaveStates.Length == 0)
            {
                return Families.Unknown;
            }

            // Enum values compare by their underlying value, so duplicates of one family count
            // once.
            var distinctCount = slaveStates.Distinct().Count();
            if (distinctCount != 1)
            {
                return Families.Unknown;
            }

            return slaveStates[0];
        }

        private void OnSlavesChanged(object sender, EventArgs e)
        {
            // Slaves are contributing to our displayed state so determine it that way.
            HandleOutputValidityChanged();
        }

        #endregion


        #region Slaves Codepath

        private bool IsSlave
        {
            get { return Regularity.IsSlaveRegularity(); }
        }

        /// <summary>
        /// Stores the value before notifying masters, because masters read LastDisplayedState from
        /// this slave when they recompute.
        /// </summary>
        private void SetDisplayedState(Families value)
        {
            LastDisplayedState = value;
            this.SendToDisplays(EnumValueEventArgs<Families>.GetEnumValueEventArgs(value));
            UpdateMasters();
        }

        /// <summary>
        /// Each master of this type recomputes from all of its slaves, not just from this one.
        /// </summary>
        private void UpdateMasters()
        {
            foreach (var master in this.GetMasters<IoParametersFamilyAssignerFunction>())
            {
                master.HandleOutputValidityChanged();
            }
        }

        #endregion
    }

    /// <summary>
    /// Controller for a latched clip indicator: a master displays whether any enabled slave is
    /// latched, and applying a value on the master sets or clears those slaves.
    /// </summary>
    public class LatchedSignalClipFlagParameterController : BoolParameterController
    {
        /// <summary>
        /// The cast relies on GenericFunction being the function passed to the base constructor;
        /// the master's display is initialised only after the controller is fully built.
        /// </summary>
        public LatchedSignalClipFlagParameterController(FunctionId functionId)
            : base(new LatchedSignalClipFlagFunction(functionId))
        {
            ((LatchedSignalClipFlagFunction)GenericFunction).InitialiseDisplay();
        }

        /// <summary>
        /// Both overrides return false, turning off the base class behaviour their names describe
        /// for this flag.
        /// </summary>
        protected override bool AppliesParameterValuesViaGroupingMasterWhenMonoSlave
        {
            get { return false; }
        }

        protected override bool AppliesValueToParameterUponAttachmentAsPrimaryStateRecaller
        {
            get { return false; }
        }

        #region LatchedSignalClipFlagFunction

        /// <summary>
        /// Not stored, so the latched state is not saved or recalled.
        /// </summary>
        [Storage("None")]
        private sealed class LatchedSignalClipFlagFunction : BoolParameterControlBoolGenericFunction
        {
            /// <summary>
            /// Fixed from the regularity at construction; IsMaster is its negation, so any function
            /// that is not a slave behaves as a master.
            /// </summary>
            private readonly bool m_isSlave;
        
            public LatchedSignalClipFlagFunction(FunctionId functionId) :
                base(functionId, s_legends, AutoSection.NotSet, false)
            {
                m_isSlave = (GenericAssignerFunction.Id.Regularity.IsSlaveRegularity());
            }

            private static readonly string[] s_legends = { "Clip", "Signal clip" };

            protected override GenericGrouping BuildGrouping()
            {
                return new NoGroupingMasterSlaveGenericGrouping(this);
            }

            /// <summary>
            /// During controller creation a master shows the combined
            /// clip state of its slaves.
            /// </summary>
            public void InitialiseDisplay()
            {
                if (IsMaster)
                {
                    HandleValueChanged();
                }
            }

            private bool IsMaster
            {
                get
                {
                    return !m_isSlave;
                }
            }

            /// <summary>
            /// Uses an as-cast, so it yields null if the owning controller is of another type.
            /// </summary>
            private LatchedSignalClipFlagParameterController ParameterControlController
            {
                get { return ((IParameterControllerFunction)this).ParameterController as LatchedSignalClipFlagParameterController; }
            }

            /// <summary>
            /// After a slave's hardware update, its masters recompute their displayed flag from all
            /// enabled slaves.
            /// </summary>
            protected override void UpdateHardware()
            {
                base.UpdateHardware();
                if (m_isSlave)
                {
                    UpdateMasters();
                }
            }

            /// <summary>
            /// Only a master pushes an applied value on to its slaves.
            /// </summary>
            protected override void NewValueApplied()
            {
                base.NewValueApplied();
                if (IsMaster)
                {
                    NotifySlaves();
                }
            }

            /// <summary>
            /// Re-evaluated on every read and snapshotted with ToArray; slaves whose controller
            /// output is disabled are left out, and the out flag from the controller is discarded.
            /// </summary>
            private IEnumerable<LatchedSignalClipFlagFunction> Slaves
            {
                get
                {
                    bool noSlavesHaveExpectedValue;
                    return ParameterControlController.GetSlaveParameterControllerFunctions(
                        out noSlavesHaveExpectedValue)
                        .Cast<LatchedSignalClipFlagFunction>()
                        .Where(slaveFunction => slaveFunction.ParameterControlController.OutputEnabled).ToArray();
                }
            }

            /// <summary>
            /// When any slave is set, clear all slaves; otherwise set every slave that is clear.
            /// </summary>
            private void NotifySlaves()
            {
                // Example: slaves at true and false both become false; slaves at false and false
                // both become true. Slaves are passed false as the second argument of SetValue.
                if (IsActive())
                {
                    foreach (var slaveFunction in Slaves)
                    {
                        slaveFunction.SetValue(BoolValueEventArgs.False, false);
                    }
                }
                else
                {
                    foreach (var slaveFunction in Slaves.Where(slaveFunction => slaveFunction.CurrentBoolValue.BoolValue == false))
                    {
                        slaveFunction.SetValue(BoolValueEventArgs.True, false);
                    }
                }
            }

            /// <summary>
            /// Forces the display to the OR of enabled slave values rather than to this function's
            /// own value.
            /// </summary>
            private void HandleValueChanged()
            {
                bool active = IsActive();
                base.GenericAssignerFunction.ForceDisplay(BoolValueEventArgs.GetBoolValueEventArgs(active));
            }

            /// <summary>
            /// Slaves with no current value are dropped; no remaining values gives false, otherwise
            /// true if any is true, so false, null and true gives true.
            /// </summary>
            private bool IsActive()
            {
                var values = Slaves.Select(m => m.CurrentBoolValue).WhereNotNull().Select(v => v.BoolValue).ToArray();
                if (values.Length == 0)
                {
                    return false;
                }
                return values.Any(v => v);
            }

            /// <summary>
            /// The cast assumes every grouping master of this controller is a
            /// LatchedSignalClipFlagFunction.
            /// </summary>
            private void UpdateMasters()
            {
                ParameterControlController.ForAllGroupingMasterFunctions(f => ((LatchedSignalClipFlagFunction)f).HandleValueChanged());
            }
        }

        #endregion LatchedSignalClipFlagFunction

    }
    /// <summary>
    /// Controller for the limiter-active flag, starting false, not stored, with Relative grouping.
    /// </summary>
    public class LimiterActiveParameterController : BoolParameterController
    {
        public LimiterActiveParameterController(FunctionId functionId, AutoSection autoSection) :
            base(new LimiterActiveFunction(functionId, autoSection))
        {
        }

        [ActionLinkable(true)]
        [Storage("None")]
        [Grouping("Relative")]
        private sealed class LimiterActiveFunction : BoolParameterControlBoolGenericFunction
        {
            public LimiterActiveFunction(FunctionId functionId, AutoSection autoSection)
                : base(functionId, s_legends, autoSection, false)
            {
            }

            private static readonly string[] s_legends = { "LA  ", "Limiter Active" };
        }
    }

    /// <summary>
    /// Controller for the limiter switch, starting false, stored in snapshots, with Relative
    /// grouping.
    /// </summary>
    public class LimiterParameterController : BoolParameterController
    {
        public LimiterParameterController(FunctionId functionId, AutoSection autoSection) :
            base(new LimiterFunction(functionId, autoSection))
        {
        }

        [Storage("Snapshot")]
        [ActionLinkable(true)]
        [Grouping("Relative")]
        private sealed class LimiterFunction : BoolParameterControlBoolGenericFunction
        {
            public LimiterFunction(FunctionId functionId, AutoSection autoSection)
                : base(functionId, s_legends, autoSection, false)
            {
            }

            private static readonly string[] s_legends = { "Lim ", "Limiter" };
        }
    }

    /// <summary>
    /// Controller for the lock switch, starting false, stored in snapshots, linked through LinkTo
    /// grouping.
    /// </summary>
    public class LockParameterController : BoolParameterController
    {
        public LockParameterController(FunctionId functionId, AutoSection autoSection) :
            base(new LockFunction(functionId, autoSection))
        {
        }

        [Grouping("LinkTo")]
        [ActionLinkable(true)]
        [Storage("Snapshot")]
        private sealed class LockFunction : BoolParameterControlBoolGenericFunction
        {
            public LockFunction(FunctionId functionId, AutoSection autoSection)
                : base(functionId, s_legends, autoSection, false)
            {
            }

            private static readonly string[] s_legends = { "Lock", "Lock" };
        }
    }

    /// <summary>
    /// Controller for mute, starting false; it is not stored in snapshots and groups relatively.
    /// </summary>
    public class MuteParameterController : BoolParameterController
    {
        public MuteParameterController(FunctionId functionId, AutoSection autoSection) :
            base(new MuteFunction(functionId, autoSection))
        {
        }

        [Grouping("Relative")]
        [Storage("None")]
        [ActionLinkable(true)]
        private sealed class MuteFunction : BoolParameterControlBoolGenericFunction
        {
            public MuteFunction(FunctionId functionId, AutoSection autoSection)
                : base(functionId, s_legends, autoSection, false)
            {
            } 

            private static readonly string[] s_legends = { "Mute", "Mute" };
        }
    }

    /// <summary>
    /// Integer controller for the pad amount, with no storage and no grouping.
    /// </summary>
    public sealed class PadAmountParameterController : IntParameterController
    {
        public PadAmountParameterController(FunctionId functionId, AutoSection autoSection)
            : base(new PadAmountFunction(functionId, autoSection))
        {
        }

        [Storage("None")]
        [Grouping("None")]
        [ActionLinkable(true)]
        private sealed class PadAmountFunction : ParameterControlIntRealGenericFunction
        {
            private static readonly string[] s_legends = {"PdAm", "Pad Amount"};
            
            /// <summary>
            /// The base receives 0 and the full int range.
            /// </summary>
            public PadAmountFunction(FunctionId functionId, AutoSection autoSection)
                : base(0, int.MinValue, int.MaxValue)
            {
                // Wires an integer-display knob assigner with the legends, plus storage and
                // grouping objects that match the None attributes above.
                SetFunctions(new KnobGenericAssignerFunction(functionId, DisplayAs.DisplayAsInt, s_legends, this),
                    new NoGenericStorage(this),
                    new NoGenericGrouping(this));
            }
        }
    }

    /// <summary>
    /// Controller for the pad switch; the function starts at false, equal to DefaultValue, and uses
    /// Relative grouping.
    /// </summary>
    public sealed class PadParameterController : BoolParameterController
    {
        public const bool DefaultValue = false;

        public PadParameterController(FunctionId functionId, AutoSection autoSection)
            : base(new PadFunction(functionId, autoSection))
        {
        }

        [ActionLinkable(true)]
        [Grouping("Relative")]
        [Storage("Snapshot")]
        private sealed class PadFunction : BoolParameterControlBoolGenericFunction
        {
            public PadFunction(FunctionId functionId, AutoSection autoSection) :
                base(functionId, s_legends, autoSection, false)
            {
            }

            private static readonly string[] s_legends = { "Pad " };
        }
    }

    /// <summary>
    /// Controller for the live mic amp pad, starting false like DefaultValue; unlike the pad switch
    /// it groups through LinkTo.
    /// </summary>
    public sealed class LiveMicAmpPadParameterController : BoolParameterController
    {
        public const bool DefaultValue = false;

        public LiveMicAmpPadParameterController(FunctionId functionId, AutoSection autoSection)
            : base(new LiveMicAmpPadFunction(functionId, autoSection))
        {
        }

        [Storage("Snapshot")]
        [Grouping("LinkTo")]
        [ActionLinkable(true)]
        private sealed class LiveMicAmpPadFunction : BoolParameterControlBoolGenericFunction
        {
            public LiveMicAmpPadFunction(FunctionId functionId, AutoSection autoSection)
                : base(functionId, s_legends, autoSection, false)
            {
            }

            private static readonly string[] s_legends = {"Pad "};
        }
    }
}
