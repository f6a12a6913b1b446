/*
 * Models one analogue input channel of a slot and exposes its device parameters through the
 * members of several interfaces. The static factory builds one instance per channel number in a
 * range, using the private constructor, which passes the slot and number to the base class. Most
 * parameter properties return a backing field as stored. The reset-gain-compensation property
 * reads the current input mode to choose between a microphone and a line parameter. Snapshot calls
 * are forwarded to other TakeSnapshot and ApplySnapshot members, and Dispose releases handlers,
 * subscriptions and the ownership enforcer before the base class cleans up.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.WelveZo;
using PRIRORA.DanteStageBox;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Control;
using PRIRORA.IODevice.Parameter;
using PRIRORA.IODevice.Snapshotting;
using PRIRORA.SolraLor.Domains;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.TempestDante.IODevice.Snapshotting;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteStageBox.Driver
{
    internal sealed class DomainProviderOutlineAttribute : ClientSetOutlineAttribute, IOwnable,
                                            ActionCollectionOutlineAttribute, ISnapshottable<AnalogueInputParameterId>
    {
        /// <summary>
        /// One trace source is shared by every channel instance and is returned by the Trace
        /// property.
        /// </summary>
        private static readonly SeverityTraceSource log =
                new SeverityTraceSource("DanteStageBox.Driver.UncompensatedInputChannelDriver");

        /// <summary>
        /// GetRenraTroDeviceParametersBuilder returns this builder as stored.
        /// </summary>
        private IBuildsRenraTroDeviceParameters parametersBuilder;
        private SwitchDeviceParameter switchParameter;
        private AnalogueInputModeDeviceParameter inputModeParameter;
        private SignalOverloadFlagDeviceParameter signalOverloadParameter;
        private LatchingFlagDeviceParameter latchingFlagParameter;
        /// <summary>
        /// ResolveAssemblyAndReplacePage returns either this parameter or the line one, depending
        /// on the input mode, while SplitReferenceAndReplacePage returns both.
        /// </summary>
        private ResetGainCompensationDeviceParameter micResetGainCompensationParameter;
        private ResetGainCompensationDeviceParameter lineResetGainCompensationParameter;
        
        /// <summary>
        /// SplitConditionAndReplacePage yields this handler as its only element, and Dispose
        /// releases it last.
        /// </summary>
        private GainAdjustmentHandler gainAdjustmentHandler;
        /// <summary>
        /// Dispose releases the two subscriptions in reverse order, second before first.
        /// </summary>
        private IDisposable firstSubscription;
        private IDisposable secondSubscription;
        private AutoPadReadOnlyHandler autoPadReadOnlyHandler;
        private LocalOwnershipEnforcer ownershipEnforcer;
        private EnumeratedParametersCollection<AnalogueInputParameterId> snapshotParameters;
        private StringDeviceParameter nameParameter;
        private StringDeviceParameter labelParameter;
        private GainDeviceParameter gainParameter;
        private GainDeviceParameter lineGainParameter;
        private CompensatedGainDeviceParameter micGainCompensationPointParameter;
        private SwitchDeviceParameter padParameter;
        private SwitchDeviceParameter autoPadParameter;

        /// <summary>
        /// Asserts that the slot is non-null, then creates one channel per number in the requested
        /// range.
        /// </summary>
        public static DomainProviderOutlineAttribute[] LoadAssistantAndReplacePage(Slot slot, ushort firstIndex,
                                                                 ushort count)
        {
            PriroraAssert.Assert(slot != null, "slot != null");

            // Channel numbers start at firstIndex, so a first index of 1 and a count of 4 yields
            // channels 1, 2, 3 and 4. A count of 0 yields an empty array.
            var returnValue = Enumerable.Range(firstIndex, count)
                    .Select(channelNumber => new DomainProviderOutlineAttribute(slot, channelNumber))
                    .ToArray();
            // These postconditions check that the array holds exactly count entries and that none
            // of them is null.
            PriroraAssert.Assert(returnValue.Length == count, "returnValue.Length == count");
            PriroraAssert.Assert(PriroraAssert.ForAll(returnValue, entry => entry != null), "One or more result entries are null.");
            return returnValue;
        }

        protected override string ParameterNamePrefix
        {
            get { return "DanteStageBox.AnalogueInput."; }
        }

        public override IBuildsRenraTroDeviceParameters GetRenraTroDeviceParametersBuilder()
        {
            return parametersBuilder;
        }

        /// <summary>
        /// As an explicit interface implementation, this is reachable only through an
        /// ISnapshottable&lt;AnalogueInputParameterId&gt; reference.
        /// </summary>
        EnumeratedParametersCollection<AnalogueInputParameterId> ISnapshottable<AnalogueInputParameterId>.
                SnapshotParameters { get { return snapshotParameters; } }

        Dictionary<object, object> ISnapshottable.TakeSnapshot()
        {
            // An explicit implementation cannot be called as this.TakeSnapshot(), so this call
            // binds to another accessible TakeSnapshot member and does not recurse.
            return this.TakeSnapshot();
        }

        bool ISnapshottable.ApplySnapshot(Snapshot snapshot)
        {
            // The same binding rule applies here, so the snapshot is handed to another
            // ApplySnapshot member and its result is returned.
            return this.ApplySnapshot(snapshot);
        }

        public override StringDeviceParameter NameParameter
        {
            get { return nameParameter; }
        }

        public override StringDeviceParameter LabelParameter
        {
            get { return labelParameter; }
        }

        GainDeviceParameter ActionCollectionOutlineAttribute.DetachFunctionAndReplacePage
        {
            get { return gainParameter; }
        }

        internal GainDeviceParameter LineGainParameter
        {
            get { return lineGainParameter; }
            private set { lineGainParameter = value; }
        }
        
        public BoolDeviceParameter<bool> PrintMenuItemAndReplacePage
        {
            get { return switchParameter; }
        }

        public EnumDeviceParameter<AnalogueInputMode> SaveDirectoryAndReplacePage
        {
            get { return inputModeParameter; }
        }

        IEnumerable<GainAdjustmentHandler> ActionCollectionOutlineAttribute.SplitConditionAndReplacePage
        {
            // The iterator runs lazily, so it yields whatever the field holds at the time it is
            // enumerated.
            get { yield return gainAdjustmentHandler; }
        }

        void ActionCollectionOutlineAttribute.JoinConditionAndReplacePage(SwitchDeviceParameter parameter)
        {
        }

        private CompensatedGainDeviceParameter MicGainCompensationPointParameter
        {
            get { return micGainCompensationPointParameter; }
            set { micGainCompensationPointParameter = value; }
        }

        private SwitchDeviceParameter PadParameter
        {
            get { return padParameter; }
            set { padParameter = value; }
        }

        private SwitchDeviceParameter AutoPadParameter
        {
            get { return autoPadParameter; }
            set { autoPadParameter = value; }
        }

        public ResetGainCompensationDeviceParameter ResolveAssemblyAndReplacePage
        {
            get
            {
                // Value is read through the DeviceParameter base and unboxed to the enum. For
                // example, Microphone selects the mic parameter, and any other mode selects the
                // line parameter.
                ResetGainCompensationDeviceParameter returnValue =
                        (AnalogueInputMode)((DeviceParameter)inputModeParameter).Value == AnalogueInputMode.Microphone
                        ? micResetGainCompensationParameter : lineResetGainCompensationParameter;
                // Catches the case where the selected parameter has not been set.
                PriroraAssert.Assert(returnValue != null);
                return returnValue;
            }
        }

        public IEnumerable<BoolDeviceParameter<bool>> ProcessClientAndReplacePage
        {
            get
            {
                // The overload flag is yielded first and the latching flag second, evaluated
                // lazily on each enumeration.
                yield return signalOverloadParameter;
                yield return latchingFlagParameter;
            }
        }

        public IEnumerable<BoolDeviceParameter<bool>> SplitReferenceAndReplacePage
        {
            get
            {
                // Each call allocates a new array with the mic parameter before the line
                // parameter, so callers never share one instance.
                return new BoolDeviceParameter<bool>[]
                {
                    micResetGainCompensationParameter,
                    lineResetGainCompensationParameter
                };
            }
        }

        public override SeverityTraceSource Trace { get { return log; } }

        /// <summary>
        /// The ownership context is taken from the enforcer on each access, so it mirrors the
        /// enforcer's current context.
        /// </summary>
        IOwnershipContext IOwnable.OwnershipContext { get { return ownershipEnforcer.OwnershipContext; } }

        protected override void Dispose(bool disposing)
        {
            // The try/finally makes sure base.Dispose runs even if one of the releases below
            // throws; when disposing is false, only the base call runs.
            try
            {
                if (disposing)
                {
                    // Releases in a fixed order: the auto-pad handler, then the subscriptions,
                    // then the ownership enforcer, then the gain adjustment handler.
                    autoPadReadOnlyHandler.Dispose();
                    secondSubscription.Dispose();
                    firstSubscription.Dispose();
                    ownershipEnforcer.Dispose();
                    gainAdjustmentHandler.Dispose();
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// The constructor is private, so instances are created only through the static factory; it
        /// forwards the slot and channel number to the base class.
        /// </summary>
        private DomainProviderOutlineAttribute(Slot slot, int channelNumber) : base(slot, channelNumber)
        {
        }
    }
}
