/*
 * Defines the pan controls for a channel strip. Each control holds one pan parameter as a real or
 * boolean value and is wired, through SetFunctions, to a knob or switch assigner, a storage back
 * end and a master/slave grouping. The storage is chosen by
 * Options.Options.IsControlRoomCoreFamily: snapshot-based storage when it is false, memento file
 * storage when it is true. A limiting control (PanLimitingRealGenericFunction) refreshes its
 * paired limited control whenever its value or its enabled state changes. The limited control then
 * passes its requested output through a LimitingFunction, which is fed the limiting control's
 * current value. Hardware writes go through PanGenericFunctionHelper, and ThetaPanWidthFunction
 * passes a "source includes rear" flag from its slaves up to its masters.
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
    /// A pan real value whose output is clamped by another pan parameter's current value. The
    /// isFixed flag pins it to its initial value.
    /// </summary>
    internal abstract class LimitedPanningRealGenericFunction : PanningRealGenericFunction, IAppliesValidity
    {
        /// <summary>
        /// Receives the requested value and the limiting parameter's current value, and returns the
        /// value to output. If it returns the requested value unchanged, no limiting is applied.
        /// </summary>
        public delegate double LimitingFunction(double requestedValue, double limitingFunctionValue);

        private readonly LimitingFunction limitingFunction;
        private readonly PanParameter limitingParameter;
        /// <summary>
        /// When true, RestrictValue always yields InitValue and input validity is forced to
        /// FunctionDisabled, so the control cannot be moved.
        /// </summary>
        private readonly bool isFixed;

        protected LimitedPanningRealGenericFunction(string name, AssignerRegularity regularity, int stripIndex, int controlIndex,
                                 string[] legends, PanSection panSection, RealValueEventArgs initValue, double minValue,
                                 double maxValue, DisplayAs displayAs, PanParameter panParameter,
                                 PanParameter limitingParameter, LimitingFunction limitingFunction, bool isFixed = false)
            : base(panSection, panParameter, initValue, minValue, maxValue)
        {
            this.isFixed = isFixed;
            this.limitingParameter = limitingParameter;
            this.limitingFunction = limitingFunction;

            var genericAssignerFunction = new KnobGenericAssignerFunction(name, regularity, stripIndex, controlIndex, displayAs, legends, this);
            GenericStorage storageFunction;

            // Non core-family builds store an offset real value in the pan section's automation
            // snapshot; core-family builds store to a control-category memento file.
            if (!Options.Options.IsControlRoomCoreFamily)
            {
                storageFunction = new OffsetRealSnapshotStorageGenericStorage(this, panSection.AutoSection);
            }
            else
            {
                storageFunction = new MementoFileStorageGenericStorage(this, regularity, FileStorageCategory.Control);
            }

            SetFunctions(genericAssignerFunction, storageFunction, new LinkToMasterSlaveGenericGrouping(this));
        }

        /// <summary>
        /// Limiting happens only at output, so the stored value keeps whatever was requested. For
        /// example, a width of 100 can be output lower while the limiting angle is off centre, and
        /// it comes back in full once the limiter is disabled.
        /// </summary>
        public override ValueEventArgs LimitOutputValue(ValueEventArgs requestedVal)
        {
            var newValue = requestedVal as RealValueEventArgs;

            // Callers must pass a RealValueEventArgs. If they do not, newValue is null and the
            // dereference below would throw.
            PriroraAssert.Assert(newValue != null);

            ValueEventArgs limitedVal = requestedVal;

            //if the limiting function is enabled and not the pan function limit the width param.
            var limitingPanFunction = PanFunctionHelper.PanSection.GetPanningFunction(limitingParameter).AsGenericFunction as PanningRealGenericFunction;

            // If the limiting parameter does not resolve to an enabled PanningRealGenericFunction,
            // the requested value goes to the base limiting unchanged.
            if (limitingPanFunction != null && limitingPanFunction.PanFunctionHelper.FunctionEnabled)
            {
                var angle = limitingPanFunction.CurrentRealValue.RealValue;
                var newVal = newValue.RealValue;

                var width = limitingFunction(newVal, angle);

                // A new event args object is created only when the limiting function actually
                // changed the value. The base LimitOutputValue still applies its own range
                // limiting afterwards.
                if (width != newVal)
                {
                    limitedVal = new RealValueEventArgs(width);
                }
            }

            return base.LimitOutputValue(limitedVal);
        }

        protected override ValueEventArgs RestrictValue(ValueEventArgs requestedVal)
        {
            // A fixed function ignores every request and returns its initial value.
            return isFixed ? InitValue : base.RestrictValue(requestedVal);
        }

        /// <summary>
        /// Maps a single enabled flag onto matching input and output validities: Valid when
        /// enabled, FunctionDisabled otherwise.
        /// </summary>
        void IAppliesValidity.ApplyExternalValidity(bool enabled)
        {
            ((IAppliesValidity)this).ApplyExternalValidity(enabled ? InputValidity.Valid : InputValidity.FunctionDisabled, enabled ? OutputValidity.Valid : OutputValidity.FunctionDisabled);
        }

        /// <summary>
        /// Input validity is overridden to FunctionDisabled for fixed functions, while output
        /// validity passes through. The cast assumes the assigner derives from
        /// DisableableAssignerFunction and throws if it does not.
        /// </summary>
        void IAppliesValidity.ApplyExternalValidity(InputValidity? inputValidity, OutputValidity? outputValidity)
        {
            ((DisableableAssignerFunction)GenericAssignerFunction).SetValidity(isFixed ? (InputValidity?)InputValidity.FunctionDisabled : inputValidity, outputValidity);
        }
    }

    /// <summary>
    /// The control whose value limits another pan parameter. It re-drives that parameter's outputs
    /// whenever its own value or enabled state changes, so the limit is recalculated.
    /// </summary>
    internal abstract class PanLimitingRealGenericFunction : PanningRealGenericFunction
    {
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("PanLimitingFunction", System.Diagnostics.SourceLevels.Warning);

        /// <summary>
        /// Identifies the LimitedPanningRealGenericFunction in the same pan section that this value
        /// limits.
        /// </summary>
        private readonly PanParameter limitedParameter;

        protected PanLimitingRealGenericFunction(string name, AssignerRegularity regularity, int stripIndex, int controlIndex, string[] legends,
                                 PanSection panSection, RealValueEventArgs initValue, double minValue,
                                 double maxValue, DisplayAs displayAs, PanParameter panParameter, PanParameter limitedParameter, bool knobOption = false)
            : base(panSection, panParameter, initValue, minValue, maxValue)
        {
            this.limitedParameter = limitedParameter;

            // Uses the full knob constructor mainly to pass knobOption through. The other
            // arguments are explicit linear, unitless settings with a step of 1.0.
            var genericAssignerFunction = new KnobGenericAssignerFunction(name, regularity, stripIndex, controlIndex, displayAs,
                legends, this, false, ScaleType.Linear, double.NaN, double.NaN, 1.0, DisplayUnits.Unitless, KnobGenericAssignerFunction.LinkBehaviour.Normal, false, knobOption);

            GenericStorage storageFunction;

            if (!Options.Options.IsControlRoomCoreFamily)
            {
                storageFunction = new OffsetRealSnapshotStorageGenericStorage(this, panSection.AutoSection);
            }
            else
            {
                storageFunction = new MementoFileStorageGenericStorage(this, regularity, FileStorageCategory.Control);
            }

            SetFunctions(genericAssignerFunction, storageFunction, new LinkToMasterSlaveGenericGrouping(this));
        }

        /// <summary>
        /// A new value only affects the limited function while this function is enabled. When it is
        /// disabled, LimitOutputValue on the other side ignores it anyway.
        /// </summary>
        protected override void NewValueApplied()
        {
            if(PanFunctionHelper.FunctionEnabled)
            {
                RefreshLimitedFunction();
            }
        }

        /// <summary>
        /// Looks up the limited parameter's function and re-applies its outputs so that
        /// LimitOutputValue runs again against this function's current value. It does nothing if
        /// that parameter is not a LimitedPanningRealGenericFunction.
        /// </summary>
        private void RefreshLimitedFunction()
        {
            var funcToRefresh = PanFunctionHelper.PanSection.GetPanningFunction(limitedParameter) as LimitedPanningRealGenericFunction;

            if (funcToRefresh != null)
            {
                var grouping = funcToRefresh.GenericGrouping as MasterSlaveGenericGrouping;

                if (grouping != null)
                {
                    // Refreshes only when the limited function has no masters. A function that has
                    // masters is not refreshed from here.
                    if (grouping.GetMasterFunctions().Count == 0)
                    {
                        funcToRefresh.RefreshOutputs();
                    }
                }
                else
                {
                    // Reported as an error trace rather than thrown, so the refresh is simply
                    // skipped.
                    trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
                                               "pan function {0}'s grouping isn't MasterSlaveGenericGrouping", funcToRefresh);
                }
            }
        }

        /// <summary>
        /// Refreshes on both enable and disable, unlike NewValueApplied, so the limited value is
        /// re-clamped when limiting starts and released when it stops.
        /// </summary>
        protected override void UpdateOnEnableChanged(bool enabled)
        {
            base.UpdateOnEnableChanged(enabled);
            RefreshLimitedFunction();
        }
    }

    /// <summary>
    /// Boolean counterpart of PanningRealGenericFunction: it owns a PanGenericFunctionHelper for
    /// its pan parameter and sends hardware updates through it.
    /// </summary>
    internal abstract class PanningBoolGenericFunction : BoolGenericFunction, IPanningGenericFunction
    {
        protected readonly PanGenericFunctionHelper panFunctionHelper;

        protected PanningBoolGenericFunction(PanSection panSection, PanParameter panParameter, BoolValueEventArgs initValue)
            : base(initValue)
        {
            panFunctionHelper = new PanGenericFunctionHelper(panSection, this, panParameter);
        }

        GenericFunction IPanningGenericFunction.AsGenericFunction => this;
        PanGenericFunctionHelper IPanningGenericFunction.PanFunctionHelper => panFunctionHelper;

        protected override void UpdateHardware()
        {
            PanProcessingBlock.Trace.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "PanningBoolGenericFunction {0}: Update Hardware called with value {1}",
                                                panFunctionHelper.PanParameter, CurrentBoolValue);

            panFunctionHelper.HandleUpdateHardware();
        }

        /// <summary>
        /// Enable changes have no effect on boolean pan functions.
        /// </summary>
        void IPanningGenericFunction.UpdateOnEnableChanged(bool enabled)
        {
        }
    }

    /// <summary>
    /// Base for real-valued pan parameters. It binds the value to a pan section parameter through
    /// PanGenericFunctionHelper, which receives the hardware updates.
    /// </summary>
    internal abstract class PanningRealGenericFunction : RealGenericFunction, IPanningGenericFunction
    {
        protected readonly PanGenericFunctionHelper panFunctionHelper;

        protected PanningRealGenericFunction(PanSection panSection, PanParameter panParameter, RealValueEventArgs initValue, double minValue,
                                double maxValue, double displayMin = double.NaN, double displayMax = double.NaN)
            : base(initValue, minValue, maxValue, displayMin, displayMax)
        {
            panFunctionHelper = new PanGenericFunctionHelper(panSection, this, panParameter);
        }

        GenericFunction IPanningGenericFunction.AsGenericFunction => this;
        public PanGenericFunctionHelper PanFunctionHelper => panFunctionHelper;

        protected override void UpdateHardware()
        {
            PanProcessingBlock.Trace.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "PanningRealGenericFunction {0}: Update Hardware called with value {1}",
                                                panFunctionHelper.PanParameter, CurrentRealValue);

            panFunctionHelper.HandleUpdateHardware();
        }

        /// <summary>
        /// The interface call is forwarded to a protected virtual method so that subclasses such as
        /// PanLimitingRealGenericFunction can react. The default does nothing.
        /// </summary>
        void IPanningGenericFunction.UpdateOnEnableChanged(bool enabled)
        {
            UpdateOnEnableChanged(enabled);
        }

        protected virtual void UpdateOnEnableChanged(bool enabled)
        {}
    }

    /// <summary>
    /// Theta pan angle in degrees, from -180 to 180, defaulting to 0.
    /// </summary>
    internal class ThetaPanAngleFunction : PanningRealGenericFunction
    {
        private static readonly RealValueEventArgs defaultValue = new RealValueEventArgs(0.0);

        public ThetaPanAngleFunction(string name, AssignerRegularity regularity, int stripIndex, int controlIndex,
                      PanSection panSection)
            : base(panSection, PanParameter.ThetaAngle, defaultValue, -180.0, 180.0)
        {
            var genericAssignerFunction = new KnobGenericAssignerFunction(name, regularity, stripIndex, controlIndex, DisplayAs.ThetaAngle,
                                                                          StandardLegends.ThetaPanAngleLegends, this, false, ScaleType.Linear, double.NaN, double.NaN,
                                                                          1.0, DisplayUnits.Unitless, KnobGenericAssignerFunction.LinkBehaviour.Normal, true);

            GenericStorage storageFunction;

            if (!Options.Options.IsControlRoomCoreFamily)
            {
                storageFunction = new OffsetRealSnapshotStorageGenericStorage(this, panSection.AutoSection);
            }
            else
            {
                storageFunction = new MementoFileStorageGenericStorage(this, regularity, FileStorageCategory.Control);
            }

            SetFunctions(genericAssignerFunction, storageFunction, new LinkToMasterSlaveGenericGrouping(this));
        }
    }

    /// <summary>
    /// The theta pan on/off switch. It is not an IPanningGenericFunction: its hardware update asks
    /// the pan section to re-evaluate the theta pan mode instead of going through a pan helper.
    /// </summary>
    internal class ThetaPanModeFunction : BoolGenericFunction
    {
        private static readonly string[] legends = { "θ", "θ Pan" };
        private readonly PanSection panSection;

        public ThetaPanModeFunction(string name, AssignerRegularity regularity, int stripIndex, int controlIndex,
                      PanSection panSection)
            : base(BoolValueEventArgs.False)
        {
            this.panSection = panSection;

            var genericAssignerFunction = new SwitchGenericAssignerFunction(name, regularity, stripIndex, controlIndex, legends, this);

            GenericStorage storageFunction;

            // Booleans use plain snapshot storage rather than the offset real variant used by the
            // knobs.
            if (!Options.Options.IsControlRoomCoreFamily)
            {
                storageFunction = new SnapshotStorageGenericStorage(this, panSection.AutoSection);
            }
            else
            {
                storageFunction = new MementoFileStorageGenericStorage(this, regularity, FileStorageCategory.Control);
            }

            SetFunctions(genericAssignerFunction, storageFunction, new LinkToMasterSlaveGenericGrouping(this));
        }

        protected override void UpdateHardware()
        {
            panSection.UpdateThetaPanMode();
        }
    }

    /// <summary>
    /// Theta spread from 0 to 360, defaulting to 0.
    /// </summary>
    internal class ThetaPanSpreadFunction : PanningRealGenericFunction
    {
        private static readonly RealValueEventArgs defaultValue = new RealValueEventArgs(0.0d);

        public ThetaPanSpreadFunction(string name, AssignerRegularity regularity, int stripIndex, int controlIndex,
                      PanSection panSection)
            : base(panSection, PanParameter.ThetaSpread, defaultValue, 0.0, 360.0)
        {
            var genericAssignerFunction = new KnobGenericAssignerFunction(name, regularity, stripIndex, controlIndex, DisplayAs.ThetaSpread,
                                                                          StandardLegends.ThetaPanSpreadLegends, this);

            GenericStorage storageFunction;

            if (!Options.Options.IsControlRoomCoreFamily)
            {
                storageFunction = new OffsetRealSnapshotStorageGenericStorage(this, panSection.AutoSection);
            }
            else
            {
                storageFunction = new MementoFileStorageGenericStorage(this, regularity, FileStorageCategory.Control);
            }

            SetFunctions(genericAssignerFunction, storageFunction, new LinkToMasterSlaveGenericGrouping(this));
        }
    }

    /// <summary>
    /// Theta width from -300 to 300, defaulting to 100, with an optional read-only LED showing
    /// whether the source includes the rear.
    /// </summary>
    internal class ThetaPanWidthFunction : PanningRealGenericFunction
    {
        private static readonly RealValueEventArgs defaultValue = new RealValueEventArgs(100.0d);

        /// <summary>
        /// Null when no LED name is given, which is why every use is null-conditional.
        /// </summary>
        private readonly ReadonlyLedAssignerFunction includesRearLed;
        private bool sourceIncludesRear;

        public ThetaPanWidthFunction(string name, AssignerRegularity regularity, int stripIndex, int controlIndex,
                      PanSection panSection, string includesRearLedName = null)
            : base(panSection, PanParameter.ThetaWidth, defaultValue, -300.0, 300.0)
        {
            var genericAssignerFunction = new KnobGenericAssignerFunction(name, regularity, stripIndex, controlIndex, DisplayAs.ThetaWidth,
                                                                          StandardLegends.ThetaPanWidthLegends, this);

            GenericStorage storageFunction;

            if (!Options.Options.IsControlRoomCoreFamily)
            {
                storageFunction = new OffsetRealSnapshotStorageGenericStorage(this, panSection.AutoSection);
            }
            else
            {
                storageFunction = new MementoFileStorageGenericStorage(this, regularity, FileStorageCategory.Control);
            }

            SetFunctions(genericAssignerFunction, storageFunction, new LinkToMasterSlaveGenericGrouping(this));

            if (includesRearLedName != null)
            {
                includesRearLed = new ReadonlyLedAssignerFunction(includesRearLedName, regularity, stripIndex, controlIndex,
                                                             LedValueEventArgs.Off, includesRearLegends);
            }
        }

        private static readonly string[] includesRearLegends = { "IncR", "ThetaSourceIncludesRear" };

        public bool SourceIncludesRear
        {
            get { return sourceIncludesRear; }
            private set
            {
                sourceIncludesRear = value;
            }
        }

        /// <summary>
        /// Stores the flag and mirrors it on the LED. When this control has slave regularity, it
        /// also asks its masters to recompute their flag from all their slaves.
        /// </summary>
        public void SetSourceIncludesRear(bool includesRear)
        {
            SourceIncludesRear = includesRear;

            includesRearLed?.SendToDisplays(includesRear ? LedValueEventArgs.On : LedValueEventArgs.Off);

            if (GenericAssignerFunction.Regularity.IsSlaveRegularity())
            {
                UpdateMasters();
            }
        }

        /// <summary>
        /// A master's flag is the OR of its ThetaPanWidthFunction slaves. For example, if there are
        /// two slaves and one includes the rear, the master becomes true. If there is no
        /// master/slave grouping, the flag is cleared to false.
        /// </summary>
        private void UpdateFromSlaves()
        {
            var grouping = GenericGrouping as MasterSlaveGenericGrouping;
            bool anySlaveIncludesRear = false;

            if (grouping != null)
            {
                anySlaveIncludesRear = grouping.GetSlaveFunctions().OfType<ThetaPanWidthFunction>().Any(slave => slave.SourceIncludesRear);
            }

            // Going through SetSourceIncludesRear means a master that is itself a slave passes the
            // result further up.
            SetSourceIncludesRear(anySlaveIncludesRear);
        }

        /// <summary>
        /// Masters that are not ThetaPanWidthFunction are skipped.
        /// </summary>
        public void UpdateMasters()
        {
            var grouping = GenericGrouping as MasterSlaveGenericGrouping;

            if (grouping != null)
            {
                foreach (var genericFunction in grouping.GetMasterFunctions())
                {
                    (genericFunction as ThetaPanWidthFunction)?.UpdateFromSlaves();
                }
            }
        }
    }

    /// <summary>
    /// Stereo width from -100 to 100, defaulting to 100 whether fixed or not. It is limited by the
    /// LeftRight parameter through XyPanner.LimitWidth whenever that parameter's function is
    /// enabled.
    /// </summary>
    internal class PanWidthFunction : LimitedPanningRealGenericFunction
    {
        private static readonly RealValueEventArgs defaultValue = new RealValueEventArgs(100.0d);
        private static readonly RealValueEventArgs fixedDefaultValue = new RealValueEventArgs(100.0d);

        public PanWidthFunction(string name, AssignerRegularity regularity, int stripIndex, int controlIndex,
                                PanSection panSection, bool isFixed = false)
            : base(name, regularity, stripIndex, controlIndex, StandardLegends.PanWidthLegends, panSection,
                isFixed ? fixedDefaultValue : defaultValue, -100.0, 100.0, DisplayAs.Width, PanParameter.Width, PanParameter.LeftRight, XyPanner.LimitWidth, isFixed)
        {
        }
    }

    /// <summary>
    /// Feed point settings for a bus that also expose its default feed point function and where the
    /// feed sits relative to the fader.
    /// </summary>
    internal interface IBusDefaultFeedPointSettings : IBusFeedPointSettings
    {
        BusDefaultFeedPointFunction DefaultFeedPointFunction { get; }

        BusFeedRelativeToFader GetFeedRelativeToFader();
    }

    /// <summary>
    /// Lists the feed points a bus may use.
    /// </summary>
    internal interface IBusFeedPointSettings
    {
        IReadOnlyList<BusFeedPoint> ValidFeedPoints { get; }
    }
}
