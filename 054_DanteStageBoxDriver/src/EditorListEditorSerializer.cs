namespace PRIRORA.DanteStageBox.Driver
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using PRIRORA.WelveZo;
    using PRIRORA.DanteStageBox;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.Severity;
    using PRIRORA.TempestDante.IODevice;
    using PRIRORA.TempestDante.IODevice.Control;
    using PRIRORA.TempestDante.IODevice.Ownership;
    using PRIRORA.UtilsLib;

    /// <summary>Per-channel driver for analogue inputs.</summary>
    internal sealed class EditorListEditorSerializer
        : ComponentSerializerEditorSerializer<AnalogueInputParameterId>,
          IOwnable,
          ClientSettingsEditorSerializer
    {
        private static readonly SeverityTraceSource traceSource = 
            new SeverityTraceSource("DanteStageBox.Driver.UncompensatedInputChannelDriver");

        private readonly GainAdjustmentHandler gainAdjustmentHandler;

        private readonly IDisposable auditionHandler;
        private readonly IDisposable micModeHandler;

        /// <summary>Handler for the auto pad control.</summary>
        private readonly AutoPadReadOnlyHandler<AnalogueInputParameterId> autoPadHandler;

        private readonly LocalOwnershipEnforcer<AnalogueInputParameterId> ownershipEnforcer;

        /// <summary>Initializes a new instance of the <see cref="EditorListEditorSerializer"/> class.</summary>
        /// <param name="slot">
        /// The slot that the new component will be attached to.
        /// </param>
        /// <param name="unitNumber">The unit number of the new component object.</param>
        private EditorListEditorSerializer(Slot slot, int unitNumber)
            : base(slot, unitNumber)
        {
            // The gain adjustment handler reads both the analogue gain and the compensated gain
            // controls, so these parameters must already be resolvable from the base class at this
            // point; each getter asserts its control is not null.
            this.gainAdjustmentHandler = new GainAdjustmentHandler(
                                      new List<DecibelValueDeviceParameter>
                                          {
                                              this.SelectTextFileAndReplaceBuilder,
                                              this.CompensatedGainParameter
                                          },
                                      MicGain.ConfigureMicGainRange);

            // The signal presence controls are passed with a -20 value, which ties the channel
            // gain range to those two switches; this runs after the handler exists and before any
            // other handler is built.
            this.gainAdjustmentHandler.ConfigureChannelGainRangeModifiers(
                this.SignalPresenceFromOutputParameter,
                -20f,
                this.CombineSignalPresenceWithStatusParameter);

            // The audition and mic mode handlers are kept only as IDisposable, because this class
            // never calls them again except to dispose them.
            this.auditionHandler = new AuditionAutoReadOnlyHandler<AnalogueInputParameterId>(this);
            this.micModeHandler = new MicModeAutoReadOnlyHandler<AnalogueInputParameterId>(this);
            this.autoPadHandler = new AutoPadReadOnlyHandler<AnalogueInputParameterId>(this);

            // The ownership enforcer is built after every handler, so ownership rules cover a
            // fully wired channel; IOwnable.OwnershipContext depends on this field.
            this.ownershipEnforcer = this.BuildLocalOwnershipEnforcer();

            // The name is refreshed last, once every control and handler is in place.
            this.RefreshName();
        }

        /// <summary>Factory method to create new analogue input components.</summary>
        /// <param name="slot">The slot that input component will be attached to.</param>
        /// <param name="count">The number of input components to create.</param>
        /// <returns>Returns an array containing all the new components.</returns>
        public static EditorListEditorSerializer[] SaveEmulatorAndReplaceBuilder(Slot slot, ushort count)
        {
            // The factory object carries the slot so that the method group factory.Create can be
            // passed straight to Select.
            ComponentFactory factory = new ComponentFactory
                                                {
                                                    slot = slot
                                                };

            PriroraAssert.Assert(factory.slot != null, "slot != null");

            // Unit numbers are 1-based and run from 1 to count; a count of zero yields an empty
            // array, which the assertions below still accept.
            EditorListEditorSerializer[] components =
                Enumerable.Range(1, count)
                          .Select(factory.Create)
                          .ToArray();

            PriroraAssert.Assert(components.Length == count, "returnValue.Length == count");

            // Each component is checked for null, since a null entry would break callers that
            // index the array by unit number.
            PriroraAssert.Assert(PriroraAssert.ForAll(components, component => component != null),
                             "One or more result entries are null.");

            return components;
        }

        /// <summary>Gets the device control used to set the component's name.</summary>
        public override StringDeviceParameter NameParameter
        {
            get
            {
                StringDeviceParameter value = this.GetDeviceParameter<StringDeviceParameter>(AnalogueInputParameterId.Name);
                PriroraAssert.Assert(value != null);

                return value;
            }
        }

        /// <summary>Gets the device control used to set the component's label.</summary>
        public override StringDeviceParameter LabelParameter
        {
            get
            {
                StringDeviceParameter value = this.GetDeviceParameter<StringDeviceParameter>(AnalogueInputParameterId.Label);
                PriroraAssert.Assert(value != null); 
                
                return value;
            }
        }

        /// <summary>Gets the device control used for
        /// setting and getting the analogue gain value.</summary>
        public GainDeviceParameter SelectTextFileAndReplaceBuilder
        {
            get
            {
                GainDeviceParameter value = this.GetDeviceParameter<GainDeviceParameter>(AnalogueInputParameterId.Gain);
                PriroraAssert.Assert(value != null);

                return value;
            }
        }

        /// <summary>Gets the gain adjustment handlers of this driver.</summary>
        IEnumerable<GainAdjustmentHandler> 
            ClientSettingsEditorSerializer.RemoveCommandAndReplaceBuilder
        {
            get
            {
                // This channel exposes exactly one gain adjustment handler.
                yield return this.gainAdjustmentHandler;
            }
        }

        /// <summary>Sets the control that drives the auto pad of this input.</summary>
        /// <param name="autoPadParameter">The source control.</param>
        void ClientSettingsEditorSerializer.AddEditorAndReplaceBuilder(SwitchDeviceParameter autoPadParameter)
        {
            // The auto pad handler is read-only toward the device, and this call only changes
            // which switch it follows.
            this.autoPadHandler.SetAutoPadParameter(autoPadParameter);
        }

        /// <summary>Gets the device control used for
        /// setting and getting the compensated gain value.</summary>
        private CompensatedGainDeviceParameter CompensatedGainParameter
        {
            get
            {
                CompensatedGainDeviceParameter value =
                    this.GetDeviceParameter<CompensatedGainDeviceParameter>(
                        AnalogueInputParameterId.CompensatedGain);

                PriroraAssert.Assert(value != null);

                return value;
            }
        }

        /// <summary>Gets the device control that takes signal presence from the output.</summary>
        private SwitchDeviceParameter SignalPresenceFromOutputParameter
        {
            get
            {
                SwitchDeviceParameter value =
                    this.GetDeviceParameter<SwitchDeviceParameter>(
                        AnalogueInputParameterId.SignalPresenceFromOutput);

                PriroraAssert.Assert(value != null);

                return value;
            }
        }

        /// <summary>Gets the device control used for combining
        /// signal presence with status.</summary>
        private SwitchDeviceParameter CombineSignalPresenceWithStatusParameter
        {
            get
            {
                SwitchDeviceParameter value = 
                    this.GetDeviceParameter<SwitchDeviceParameter>(
                        AnalogueInputParameterId.CombineSignalPresenceWithStatus);

                PriroraAssert.Assert(value != null);

                return value;
            }
        }

        /// <summary>Gets the device control used to reset this input's compensated gain control.</summary>
        public ResetGainCompensationDeviceParameter ClearContextAndReplaceBuilder
        {
            get
            {
                // The reset control depends on the current input mode: mic mode gives the mic
                // compensation reset and any other mode gives the line reset. The answer can
                // change between calls when the mode changes, so callers should not cache it.
                ResetGainCompensationDeviceParameter value =
                    ((AnalogueInputMode)
                        this.GetDeviceParameter<AnalogueInputModeDeviceParameter>(
                            AnalogueInputParameterId.Mode).Value == AnalogueInputMode.Mic)
                        ? 
                            this.GetDeviceParameter<ResetGainCompensationDeviceParameter>(
                                AnalogueInputParameterId.ResetMicGainCompensation)
                        : 
                            this.GetDeviceParameter<ResetGainCompensationDeviceParameter>(
                                AnalogueInputParameterId.ResetLineGainCompensation);

                PriroraAssert.Assert(value != null);

                return value;
            }
        }

        /// <summary>Gets a reference to the PRIRORA severity trace source for this class.</summary>
        public override SeverityTraceSource Trace
        {
            get { return traceSource; }
        }

        /// <summary>
        /// Ownership context comes from the local enforcer, so ownership of this channel stays
        /// local to the device.
        /// </summary>
        IOwnershipContext IOwnable.OwnershipContext
        {
            get
            {
                return this.ownershipEnforcer.OwnershipContext; 
            }
        }

        /// <summary>Releases resources used by this object.</summary>
        /// <param name="disposing">
        /// If <c>true</c>, this method was called explicitly
        /// and all resources should be released; if <c>false</c> then only
        /// unmanaged resources will be released.
        /// </param>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    // The handlers are disposed before the ownership enforcer and the gain
                    // handler, in the reverse of the order they were built. They all hold
                    // references to this component, so they must be released before the base class
                    // tears the component down.
                    this.autoPadHandler.Dispose();
                    this.micModeHandler.Dispose();
                    this.auditionHandler.Dispose();
                    this.ownershipEnforcer.Dispose();

                    this.gainAdjustmentHandler.Dispose();
                }
            }
            finally
            {
                // The base class is disposed in the finally block, so it still releases its
                // resources if one of the handlers throws.
                base.Dispose(disposing);
            }
        }

        /// <summary>Holds state and code for the <see cref="EditorListEditorSerializer.SaveEmulatorAndReplaceBuilder"/> method.</summary>
        private sealed class ComponentFactory
        {
            /// <summary>Slot for all created components.</summary>
            public Slot slot;

            /// <summary>Creates and returns a new <see cref="EditorListEditorSerializer"/> component.</summary>
            /// <param name="unitNumber">
            /// The unit number of the new component.
            /// </param>
            /// <returns>Result value.</returns>
            public EditorListEditorSerializer Create(int unitNumber)
            {
                return new EditorListEditorSerializer(this.slot, unitNumber);
            }
        }
    }
}
