/*
 * Defines two abstract real-valued pan functions, and each one's constructor sets up an assigner
 * control, storage and master/slave grouping. Storage is offset snapshot storage tied to the
 * section's AutoSection unless Options.IsControlRoomCoreFamily is set, in which case it is memento
 * file storage keyed by regularity. CommandDictionary passes every requested output through a
 * supplied delegate, together with the current value of another pan parameter's function in the
 * same PanSection. FunctionEventArgs refreshes a named CommandDictionary's outputs whenever its
 * own value is applied or its enable state changes.
 */
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace AudioServer.Common
{
    internal abstract class CommandDictionary : ComponentList, IAppliesValidity
    {
        /// <summary>
        /// Receives the requested value and the limiting function's current value, and returns the
        /// value to output; returning the request unchanged means no limiting.
        /// </summary>
        public delegate double MethodList(double requestedValue, double limitingFunctionValue);

        /// <summary>
        /// Resolved through the PanSection on every limit call rather than cached.
        /// </summary>
        private readonly PanParameter limitingParam;
        private readonly MethodList valid;
        /// <summary>
        /// When set, the function stays at InitValue and its input is kept NonAssignable.
        /// </summary>
        private readonly bool tcComponent;

        protected CommandDictionary(string id, AssignerRegularity regularity, int i, int slot,
            string[] labels, PanSection panSection, RealValueEventArgs initVal, double minVal, double maxVal,
            DisplayAs displayAs, PanParameter thisParam, PanParameter limitingParam,
            MethodList valid,
            bool tcComponent = false)
            : base(panSection, thisParam, initVal, minVal, maxVal)
        {
            this.tcComponent = tcComponent;
            this.limitingParam = limitingParam;
            this.valid = valid;

            var controller = new RealGenericAssignerFunction(id, regularity, i, slot, displayAs, labels, this);

            var storage = !Options.Options.IsControlRoomCoreFamily
                ? new OffsetRealSnapshotStorageGenericStorage(this, panSection.AutoSection)
                : (GenericStorage)new MementoFileStorageGenericStorage(this, regularity);
            SetFunctions(controller, storage, new LinkToMasterSlaveGenericGrouping(this));
        }

        public override ValueEventArgs LimitOutputValue(ValueEventArgs requestedVal)
        {
            var realReqVal = requestedVal as RealValueEventArgs;
            // The cast above uses as, so a non-real argument fails this assert instead of
            // throwing.
            PriroraAssert.Assert(realReqVal != null);
            var retVal = requestedVal;

            // If the limiting parameter does not resolve to a ComponentList, or that function is
            // disabled, the request goes on unchanged.
            var limitFunction = PanFunctionHelper.PanSection.GetPanningFunction(limitingParam).AsGenericFunction as ComponentList;
            if (limitFunction != null && limitFunction.PanFunctionHelper.FunctionEnabled)
            {
                var limVal = limitFunction.CurrentRealValue.RealValue;
                var reqVal = realReqVal.RealValue;
                var newVal = valid(reqVal, limVal);
                // A new args object is made only when the delegate changed the value; otherwise
                // the caller's instance is passed on.
                if (newVal != reqVal)
                {
                    retVal = new RealValueEventArgs(newVal);
                }
            }

            // The base limiting still runs after the delegate, on whichever value was chosen.
            return base.LimitOutputValue(retVal);
        }

        protected override ValueEventArgs RestrictValue(ValueEventArgs requestedVal)
        {
            // For a tc component every request collapses to InitValue.
            return (tcComponent) ? InitValue : base.RestrictValue(requestedVal);
        }

        /// <summary>
        /// true maps to FullyAssignable/InUse and false to NonAssignable/NotInUse; it calls the
        /// other overload, so the tc rule applies here too.
        /// </summary>
        void IAppliesValidity.ApplyExternalValidity(bool fullyValid)
        {
            ((IAppliesValidity)this).ApplyExternalValidity(fullyValid ? InputValidity.FullyAssignable : InputValidity.NonAssignable, fullyValid ? OutputValidity.InUse : OutputValidity.NotInUse);
        }

        /// <summary>
        /// Output validity passes through as given, but a tc component's input is forced
        /// NonAssignable whatever was asked; the cast requires the controller to be a
        /// DisableableAssignerFunction.
        /// </summary>
        void IAppliesValidity.ApplyExternalValidity(InputValidity? input, OutputValidity? output)
        {
            ((DisableableAssignerFunction)GenericAssignerFunction).SetValidity(tcComponent ? InputValidity.NonAssignable : input, output);
        }
    }

    internal abstract class FunctionEventArgs : ComponentList
    {
        /// <summary>
        /// Shared by all instances at Warning level, so the Error event below is emitted.
        /// </summary>
        private static readonly SeverityTraceSource panLimTrace = new SeverityTraceSource("PanLimitingFunction", SourceLevels.Warning);
        /// <summary>
        /// Parameter of the CommandDictionary whose outputs are refreshed after this function
        /// changes.
        /// </summary>
        private readonly PanParameter masterParam;

        protected FunctionEventArgs(string id, AssignerRegularity regularity, int i, int slot,
                                    string[] labels, PanSection panSection, RealValueEventArgs initVal,
                                    double minVal, double maxVal, DisplayAs displayAs, PanParameter thisParam,
                                    PanParameter masterParam, bool suppressCategory = false)
            : base(panSection, thisParam, initVal, minVal, maxVal)
        {
            this.masterParam = masterParam;
            KnobGenericAssignerFunction control =
                new KnobGenericAssignerFunction(id, regularity, i, slot, displayAs, labels, this, false, suppressCategory: suppressCategory);

            var storage = !Options.Options.IsControlRoomCoreFamily
                ? new OffsetRealSnapshotStorageGenericStorage(this, panSection.AutoSection)
                : (GenericStorage)new MementoFileStorageGenericStorage(this, regularity);
            SetFunctions(control, storage, new LinkToMasterSlaveGenericGrouping(this));
        }

        protected override void NewValueApplied()
        {
            // Applied values are ignored while disabled, but an enable change still triggers a
            // refresh.
            if (PanFunctionHelper.FunctionEnabled)
                SelectView();
        }

        private void SelectView()
        {
            // Does nothing when the parameter resolves to anything other than a CommandDictionary.
            var master = PanFunctionHelper.PanSection.GetPanningFunction(masterParam) as CommandDictionary;
            if (master != null)
            {
                var m = master.GenericGrouping as MasterSlaveGenericGrouping;
                if (m != null)
                {
                    // The refresh happens only when the master function has no master of its own
                    // in its grouping.
                    if (m.GetMasterFunctions().Count == 0)
                        master.RefreshOutputs();
                }
                else
                {
                    // A wrong grouping type is only logged, and no refresh happens.
                    panLimTrace.TraceEvent(TraceEventType.Error, 0, "pan function {0}'s grouping isn't MasterSlaveGenericGrouping", master);
                }
            }
        }

        protected override void UpdateOnEnableChanged(bool enabled)
        {
            base.UpdateOnEnableChanged(enabled);
            // Not gated on FunctionEnabled, so the master also refreshes when this function is
            // switched off.
            SelectView();
        }
    }
}
