/*
 * Panning control functions for a pan section: real- and bool-valued bases send hardware updates
 * through a PanGenericFunctionHelper, and each concrete control's constructor builds an assigner
 * function, a storage and a master/slave grouping. A limited function (ServerList) passes its
 * requested output through a delegate that also takes the current value of a limiting function,
 * found by pan parameter. A limiting function (NodeProvider) refreshes the limited function's
 * outputs when its own value or enable state changes. Storage depends on
 * Options.IsControlRoomCoreFamily: snapshot storage on the section's AutoSection outside that
 * family, session file storage inside it.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace AudioServer.Common
{
    /// <summary>
    /// Real panning function whose output is limited by another pan parameter's function; it also
    /// forces input invalid and pins its value to InitValue when locked to init.
    /// </summary>
    internal abstract class ServerList : ConnectionConverter, IAppliesValidity
    {
        /// <summary>
        /// Receives the value being asked for and the limiting function's current output, and
        /// returns the value to use in its place.
        /// </summary>
        public delegate double TeltanexResolver(double requestedValue, double limitingFunctionValue);

        private readonly TeltanexResolver valueLimiter;
        /// <summary>
        /// Pan parameter used to look up the limiting function in the same pan section on every
        /// output limit, so the current function is always used.
        /// </summary>
        private readonly PanParameter limitingPanParameter;
        /// <summary>
        /// When true, RestrictValue ignores every request and input validity is always reported as
        /// invalid.
        /// </summary>
        private readonly bool lockedToInit;

        protected ServerList(string name, AssignerRegularity regularity, int stripIndex, int controlIndex, string[] legends, 
            PanSection panSection, RealValueEventArgs initValue, double minValue, double maxValue, DisplayAs displayAs,
            PanParameter panParameter, PanParameter limitingParameter, TeltanexResolver limiter, bool lockToInit = false) 
            : base(panSection, panParameter, initValue, minValue, maxValue, double.NaN, double.NaN)
        {
            lockedToInit = lockToInit;
            limitingPanParameter = limitingParameter;
            valueLimiter = limiter;

            var assignerFunction = new EditorToken(name, regularity, stripIndex, controlIndex, displayAs, legends, this);

            GenericStorage storage;
            // Outside the control room core family, values go to the automation section's offset
            // snapshots; inside it, they go to session file storage keyed by regularity.
            if (!Options.Options.IsControlRoomCoreFamily)
            {
                storage = new OffsetRealSnapshotStorageGenericStorage(this, panSection.AutoSection);
            }
            else
            {
                storage = new MementoFileStorageGenericStorage(this, regularity, FileStorageCategory.Session);
            }
            // Grouping is a LinkToMasterSlaveGenericGrouping, which NodeProvider relies on when it
            // decides whether to refresh this function.
            SetFunctions(assignerFunction, storage, new LinkToMasterSlaveGenericGrouping(this));
        }

        /// <summary>
        /// Applies the limiter before the base class limits, so base min/max limiting still applies
        /// to the limited value.
        /// </summary>
        public override ValueEventArgs LimitOutputValue(ValueEventArgs requestedVal)
        {
            var requestedValue = requestedVal as RealValueEventArgs;
            // Only real values are expected; the later RealValue read depends on this cast having
            // succeeded.
            PriroraAssert.Assert(requestedValue != null);

            var processedValue = requestedVal;
            // The result is null if the limiting parameter's function isn't a ConnectionConverter,
            // and then the request passes through unchanged.
            var limitingFunction = PanFunctionHelper.PanSection.GetPanningFunction(limitingPanParameter).AsGenericFunction as ConnectionConverter;
            // A disabled limiting function imposes no limit, so the request goes to the base class
            // as it came.
            if (limitingFunction != null && limitingFunction.PanFunctionHelper.FunctionEnabled)
            {
                var limitingFunctionOutput = limitingFunction.CurrentRealValue.RealValue;

                var requested = requestedValue.RealValue;
                var limitedValue = valueLimiter(requested, limitingFunctionOutput);

                // A new argument object is made only when the limiter changed the value; otherwise
                // the caller's instance is passed on.
                if (limitedValue != requested)
                {
                    processedValue = new RealValueEventArgs(limitedValue);
                }
            }

            return base.LimitOutputValue(processedValue);
        }

        /// <summary>
        /// Locking overrides base restriction completely: the stored InitValue is returned whatever
        /// was requested.
        /// </summary>
        protected override ValueEventArgs RestrictValue(ValueEventArgs requestedVal)
        {
            if (lockedToInit)
            {
                return InitValue;
            }
            return base.RestrictValue(requestedVal);
        }

        /// <summary>
        /// Maps one flag to both input and output validity, e.g. false gives Invalid and Invalid.
        /// </summary>
        void IAppliesValidity.ApplyExternalValidity(bool valid)
        {
            (this as IAppliesValidity).ApplyExternalValidity(valid ? InputValidity.Valid : InputValidity.Invalid, valid ? OutputValidity.Valid : OutputValidity.Invalid);
        }

        /// <summary>
        /// Locked functions always report input Invalid, so the control can't be edited, while
        /// output validity is passed on as given. The cast assumes the assigner function is a
        /// DisableableAssignerFunction.
        /// </summary>
        void IAppliesValidity.ApplyExternalValidity(InputValidity? inputValidity, OutputValidity? outputValidity)
        {
            ((DisableableAssignerFunction)GenericAssignerFunction).SetValidity(lockedToInit ? InputValidity.Invalid : inputValidity, outputValidity);
        }
    }

    /// <summary>
    /// Real panning function that limits another pan parameter's function, and refreshes that
    /// function's outputs whenever its own value or enable state changes.
    /// </summary>
    internal abstract class NodeProvider : ConnectionConverter
    {
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("PanLimitingFunction", System.Diagnostics.SourceLevels.Warning);

        /// <summary>
        /// Pan parameter of the ServerList this function limits; it is looked up again on each
        /// refresh.
        /// </summary>
        private readonly PanParameter limitedPanParameter;

        protected NodeProvider(string name, AssignerRegularity regularity, int stripIndex, int controlIndex, string[] legends, 
            PanSection panSection, RealValueEventArgs initValue, double minValue, double maxValue, DisplayAs displayAs,
            PanParameter panParameter, PanParameter limitedParameter, bool knobSetting = false) : base(panSection, panParameter, initValue, minValue, maxValue, double.NaN, double.NaN)
        {
            limitedPanParameter = limitedParameter;

            var assignerFunction = new KnobGenericAssignerFunction(name, regularity, stripIndex, controlIndex, displayAs, legends, this, false, ScaleType.Absolute, double.NaN, double.NaN, 1, DisplayUnits.Linear, KnobGenericAssignerFunction.LinkBehaviour.Relative, false, knobSetting, 1);

            GenericStorage storage;
            if (!Options.Options.IsControlRoomCoreFamily)
            {
                storage = new OffsetRealSnapshotStorageGenericStorage(this, panSection.AutoSection);
            }
            else
            {
                storage = new MementoFileStorageGenericStorage(this, regularity, FileStorageCategory.Session);
            }
            SetFunctions(assignerFunction, storage, new LinkToMasterSlaveGenericGrouping(this));
        }

        /// <summary>
        /// Refreshes only while enabled, because a disabled limiter imposes no limit on the other
        /// function.
        /// </summary>
        protected override void NewValueApplied()
        {
            if (PanFunctionHelper.FunctionEnabled)
            {
                RefreshLimitedFunction();
            }
        }

        /// <summary>
        /// Makes the limited function recompute its output, which runs its LimitOutputValue with
        /// this function's new value.
        /// </summary>
        private void RefreshLimitedFunction()
        {
            // Does nothing if the parameter's function isn't a ServerList.
            var limitedFunction = PanFunctionHelper.PanSection.GetPanningFunction(limitedPanParameter) as ServerList;
            if (limitedFunction != null)
            {
                var grouping = limitedFunction.GenericGrouping as MasterSlaveGenericGrouping;
                if (grouping != null)
                {
                    // Refreshes only when the limited function has no masters; a function with
                    // masters takes its value through the grouping instead.
                    if (grouping.GetMasterFunctions().Count == 0)
                    {
                        limitedFunction.RefreshOutputs();
                    }
                }
                else
                {
                    // Logged at Error level instead of refreshing, since the master check needs a
                    // MasterSlaveGenericGrouping.
                    trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, $"pan function {limitedFunction}'s grouping isn't {nameof(MasterSlaveGenericGrouping)}");
                }
            }
        }

        /// <summary>
        /// Refreshes on both enabling and disabling, so the limited function takes or drops the
        /// limit at once.
        /// </summary>
        protected override void UpdateOnEnableChanged(bool enabled)
        {
            base.UpdateOnEnableChanged(enabled);
            RefreshLimitedFunction();
        }
    }

    /// <summary>
    /// Bool-valued base for panning functions; hardware updates go through the shared pan helper.
    /// </summary>
    internal abstract class DockingPaneQueue : BoolGenericFunction, IPanningGenericFunction
    {
        protected readonly PanGenericFunctionHelper panHelper;

        protected DockingPaneQueue(PanSection panSection, PanParameter panParameter, BoolValueEventArgs initValue) : base(initValue, false)
        {
            panHelper = new PanGenericFunctionHelper(panSection, this, panParameter);
        }

        GenericFunction IPanningGenericFunction.AsGenericFunction => this;

        PanGenericFunctionHelper IPanningGenericFunction.PanFunctionHelper => panHelper;

        protected override void UpdateHardware()
        {
            PanProcessingBlock.Trace.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, $"PanningBoolGenericFunction {panHelper.PanParameter}: Update Hardware called with value {CurrentBoolValue}");

            panHelper.HandleUpdateHardware();
        }

        /// <summary>
        /// Enable changes have no effect on bool panning functions.
        /// </summary>
        void IPanningGenericFunction.UpdateOnEnableChanged(bool enabled)
        {
            
        }
    }

    /// <summary>
    /// Real-valued base for panning functions. It forwards hardware updates to the pan helper and
    /// turns interface enable-change calls into a virtual method that subclasses can override.
    /// </summary>
    internal abstract class ConnectionConverter : RealGenericFunction, IPanningGenericFunction
    {
        protected readonly PanGenericFunctionHelper panHelper;

        protected ConnectionConverter(PanSection panSection, PanParameter panParameter, RealValueEventArgs initValue, 
            double minValue, double maxValue, double minLimit = double.NaN, double maxLimit = double.NaN) : base(initValue, minValue, maxValue, minLimit, maxLimit, false)
        {
            panHelper = new PanGenericFunctionHelper(panSection, this, panParameter);
        }

        GenericFunction IPanningGenericFunction.AsGenericFunction => this;

        /// <summary>
        /// Public so other functions, such as ServerList's limiter lookup, can read the enabled
        /// state of a function they find.
        /// </summary>
        public PanGenericFunctionHelper PanFunctionHelper => panHelper;

        protected override void UpdateHardware()
        {
            PanProcessingBlock.Trace.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, $"PanningRealGenericFunction {panHelper.PanParameter}: Update Hardware called with value {CurrentRealValue}");

            panHelper.HandleUpdateHardware();
        }

        /// <summary>
        /// Explicit interface member that forwards to the protected virtual, so overrides in
        /// subclasses such as NodeProvider are the ones that run.
        /// </summary>
        void IPanningGenericFunction.UpdateOnEnableChanged(bool enabled)
        {
            UpdateOnEnableChanged(enabled);
        }

        /// <summary>
        /// No-op by default.
        /// </summary>
        protected virtual void UpdateOnEnableChanged(bool enabled)
        {
            
        }
    }

    /// <summary>
    /// Switch that turns theta pan mode on or off for a section; it starts off.
    /// </summary>
    internal class AddinInvoker : BoolGenericFunction
    {
        private static readonly string[] ThetaPanLegends = {"θ", "θ Pan"};

        private readonly PanSection panSection;

        public AddinInvoker(string name, AssignerRegularity regularity, int stripIndex, int controlIndex, PanSection section)
            : base(BoolValueEventArgs.False, false)
        {
            panSection = section;

            var assignerFunction = new SwitchGenericAssignerFunction(name, regularity, stripIndex, controlIndex, ThetaPanLegends, this);
            GenericStorage storage;
            if (!Options.Options.IsControlRoomCoreFamily)
            {
                // Plain snapshot storage here, not the offset variant the real-valued controls
                // use.
                storage = new SnapshotStorageGenericStorage(this, section.AutoSection);
            }
            else
            {
                storage = new MementoFileStorageGenericStorage(this, regularity, FileStorageCategory.Session);
            }
            SetFunctions(assignerFunction, storage, new LinkToMasterSlaveGenericGrouping(this));
        }

        /// <summary>
        /// The pan helper isn't used; the section is asked to re-evaluate theta pan mode directly.
        /// </summary>
        protected override void UpdateHardware()
        {
            panSection.UpdateThetaPanMode();
        }
    }

    /// <summary>
    /// Theta spread knob, 0 to 360, starting at 0.
    /// </summary>
    class BookmarkScope : ConnectionConverter
    {
        private static readonly RealValueEventArgs InitialValue = new RealValueEventArgs(0);

        public BookmarkScope(string name, AssignerRegularity regularity, int stripIndex, int controlIndex,
            PanSection panSection) : base(panSection, PanParameter.ThetaSpread, InitialValue, 0, 360, double.NaN, double.NaN)
        {
            var assignerFunction = new KnobGenericAssignerFunction(name, regularity, stripIndex, controlIndex, 
                DisplayAs.ThetaSpread, StandardLegends.ThetaPanSpreadLegends, this);

            GenericStorage storage;
            if (!Options.Options.IsControlRoomCoreFamily)
            {
                storage = new OffsetRealSnapshotStorageGenericStorage(this, panSection.AutoSection);
            }
            else
            {
                storage = new MementoFileStorageGenericStorage(this, regularity, FileStorageCategory.Session);
            }
            SetFunctions(assignerFunction, storage, new LinkToMasterSlaveGenericGrouping(this));
        }
    }

    /// <summary>
    /// Theta width knob, -300 to 300, starting at 100, which also keeps an "includes rear" flag.
    /// Slaves pass this flag up to their masters, which show it on an optional LED.
    /// </summary>
    class ActivatorLoader : ConnectionConverter
    {
        private static readonly RealValueEventArgs InitialValue = new RealValueEventArgs(100);

        private static readonly string[] IncludesRearLegends = {"IncR", "ThetaSourceIncludesRear"};

        /// <summary>
        /// Null when no LED name was given; every LED update is skipped in that case.
        /// </summary>
        private readonly ReadonlyLedAssignerFunction includesRearLed;

        private bool sourceIncludesRear;

        public ActivatorLoader(string name, AssignerRegularity regularity, int stripIndex, int controlIndex,
            PanSection panSection, string includesRearLedName = null)
            : base(panSection, PanParameter.ThetaWidth, InitialValue, -300, 300, double.NaN, double.NaN)
        {
            var assignerFunction = new KnobGenericAssignerFunction(name, regularity, stripIndex, controlIndex, DisplayAs.ThetaWidth, StandardLegends.ThetaPanWidthLegends, this);

            GenericStorage storage;
            if (!Options.Options.IsControlRoomCoreFamily)
            {
                storage = new OffsetRealSnapshotStorageGenericStorage(this, panSection.AutoSection);
            }
            else
            {
                storage = new MementoFileStorageGenericStorage(this, regularity, FileStorageCategory.Session);
            }
            SetFunctions(assignerFunction, storage, new LinkToMasterSlaveGenericGrouping(this));

            if (includesRearLedName != null)
            {
                includesRearLed = new ReadonlyLedAssignerFunction(includesRearLedName, regularity, stripIndex, controlIndex, LedValueEventArgs.Off, IncludesRearLegends, LedColourType.Yellow);
            }
        }

        public bool SourceIncludesRear
        {
            get { return sourceIncludesRear; }
            private set { sourceIncludesRear = value; }
        }

        /// <summary>
        /// Stores the flag and updates the LED. When this function has a slave regularity, it asks
        /// its masters to recompute theirs, so a change moves up through the master/slave grouping.
        /// </summary>
        public void SplitTextFile(bool includesRear)
        {
            SourceIncludesRear = includesRear;
            includesRearLed?.SendToDisplays(includesRear ? LedValueEventArgs.On : LedValueEventArgs.Off);

            if (AssignerRegularityHelper.IsSlaveRegularity(GenericAssignerFunction.Regularity))
            {
                DisconnectRegistry();
            }
        }

        /// <summary>
        /// A master's flag is true if any of its slaves' flags is true. For example, slaves with
        /// true and false give true, and no slaves give false.
        /// </summary>
        private void UpdateFromSlaves()
        {
            var includesRear = false;
            var grouping = GenericGrouping as MasterSlaveGenericGrouping;
            if (grouping != null)
            {
                // Slaves that aren't ActivatorLoader instances are skipped.
                includesRear = grouping.GetSlaveFunctions().OfType<ActivatorLoader>().Any(s => s.SourceIncludesRear);
            }

            SplitTextFile(includesRear);
        }

        /// <summary>
        /// Each master that is an ActivatorLoader recomputes its flag from its own slaves; other
        /// masters are skipped.
        /// </summary>
        public void DisconnectRegistry()
        {
            var grouping = GenericGrouping as MasterSlaveGenericGrouping;
            if (grouping != null)
            {
                foreach (var function in grouping.GetMasterFunctions())
                {
                    (function as ActivatorLoader)?.UpdateFromSlaves();
                }
            }
        }
    }

    /// <summary>
    /// Pan width control, -100 to 100, limited by the LeftRight function through
    /// XyPanner.LimitWidth; lockToInit passes straight to the base class.
    /// </summary>
    class RegistrySettings : ServerList
    {
        private static readonly RealValueEventArgs InitialValue = new RealValueEventArgs(100);
        /// <summary>
        /// Holds 100, the same value as InitialValue, so both choices start the control at 100.
        /// </summary>
        private static readonly RealValueEventArgs LockedInitialValue = new RealValueEventArgs(100);

        public RegistrySettings(string name, AssignerRegularity regularity, int stripIndex, int controlIndex,
            PanSection panSection, bool lockToInit = false)
            : base(name, regularity, stripIndex, controlIndex, StandardLegends.PanWidthLegends, panSection, lockToInit ? LockedInitialValue : InitialValue, -100, 100, DisplayAs.PanWidth, 
                PanParameter.Width, PanParameter.LeftRight,
                XyPanner.LimitWidth, lockToInit)
        {
        }
    }

    /// <summary>
    /// Gives access to the feed points a bus may use.
    /// </summary>
    interface MenuManager
    {
        IReadOnlyList<BusFeedPoint> ValidFeedPoints { get; }
    }

    /// <summary>
    /// Adds the default feed point function and the feed position relative to the fader to the list
    /// of valid feed points.
    /// </summary>
    interface MethodOptions : MenuManager
    {
        BusDefaultFeedPointFunction DefaultFeedPointFunction
        {
            get;
        }

        BusFeedRelativeToFader GetFeedRelativeToFader();
    }
}
