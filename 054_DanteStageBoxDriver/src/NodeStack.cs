/*
 * Builds one driver object per analogue input channel of a slot and attaches helper handlers to
 * that channel's device parameters. The static factory creates channels numbered from 1 up to the
 * requested count. Each constructor builds the gain adjustment, audition, mic mode and auto-pad
 * handlers and an ownership enforcer, and each of these is handed this instance or its parameters.
 * Typed property getters look up single parameters by AnalogueInputParameterId and assert that
 * they exist. Dispose releases the handlers before the base class, and the base call runs even if
 * one of them throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.WelveZo;
using PRIRORA.IODevice;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.DanteStageBox;
using PRIRORA.Severity;
using PRIRORA.TempestDante;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteStageBox.Driver
{
    /// <summary>
    /// The DSB driver for uncompensated analogue input channels.
    /// </summary>
    internal sealed class
        NodeStack :
            ToolboxQueue<AnalogueInputParameterId>,
            IOwnable,
            EditorHelper
    {
        #region Fields

        /// <summary>
        /// A single static source is shared by every channel instance, and the Trace override
        /// returns it.
        /// </summary>
        static readonly SeverityTraceSource TraceSource =
            new SeverityTraceSource(
                "DanteStageBox.Driver.UncompensatedInputChannelDriver");

        /// <summary>
        /// The gain adjustment helper.
        /// </summary>
        private readonly GainAdjustmentHandler gainAdjustmentHandler;
        /// <summary>
        /// Held only as IDisposable because the class uses this handler for nothing except
        /// disposal.
        /// </summary>
        private readonly IDisposable auditionHandler;
        /// <summary>
        /// Kept with its concrete type because the EditorHelper trigger method forwards its
        /// argument to this handler.
        /// </summary>
        readonly AutoPadReadOnlyHandler<AnalogueInputParameterId>
            autoPadHandler;

        /// <summary>
        /// Like the audition handler, this is referenced again only in Dispose.
        /// </summary>
        readonly IDisposable
            micModeHandler;

        readonly LocalOwnershipEnforcer<AnalogueInputParameterId>
            ownershipEnforcer;

        #endregion

        /// <summary>
        /// Private, so instances come only from UpdateNodeAndClonePane, which passes channel
        /// numbers starting at 1.
        /// </summary>
        NodeStack(
            Slot slot,
            int channel,
            ResourceImporter resources)
            : base(slot, channel, resources.ParameterRangeBuilder)
        {
            // The InputGain and ActualGain getters run here. The base constructor must therefore
            // already make those parameters resolvable, or their asserts fail before any handler
            // exists.
            gainAdjustmentHandler = new GainAdjustmentHandler(new List<DecibelValueDeviceParameter>{EnableTemplateAndClonePane, ActualGainParameter}, MicGain.ConfigureMicGainRange, resources.ThreadContextProvider);
            // Wires the user and registered gain-adjustment switch parameters into the handler's
            // range configuration, passing the literal -20 unchanged.
            gainAdjustmentHandler.ConfigureChannelGainRangeModifiers(UserGainAdjustmentEnabledParameter, -20, RegisteredGainAdjustmentEnabledParameter);
            // Each of these handlers receives the finished base part of this instance, so its
            // parameters can already be looked up.
            auditionHandler =
                new AuditionAutoReadOnlyHandler
                    <AnalogueInputParameterId>(this);

            micModeHandler =
                new MicModeAutoReadOnlyHandler
                    <AnalogueInputParameterId>(this);

            autoPadHandler =
                new AutoPadReadOnlyHandler
                    <AnalogueInputParameterId>(this);

            ownershipEnforcer =
                this.BuildLocalOwnershipEnforcer();

            // Runs last, so every handler and the ownership enforcer are already assigned when it
            // executes.
            RefreshName();
        }

        #region Overrides of DriverBase

        /// <summary>
        /// Update (create) the uncompensated input channel drivers.
        /// </summary>
        /// <param name="resources">
        /// The IODevice application driver.
        /// </param>
        /// <param name="slot">
        /// The top-level DSB slot.
        /// </param>
        /// <param name="count">
        /// The input channel count (typically 32).
        /// </param>
        static public NodeStack[]
            UpdateNodeAndClonePane(
                ResourceImporter resources,
                Slot slot,
                UInt16 count)
        {
            PriroraAssert.Assert(resources != null, "resources != null");

            PriroraAssert.Assert(slot != null, "slot != null");

            // Enumerable.Range(1, count) yields channel numbers 1 to count, for example 1 through
            // 32 for a count of 32. A count of 0 produces an empty array, and UInt16 rules out
            // negative counts.
            var retVal =
                Enumerable.Range(1, count)
                    .Select(
                        id => new NodeStack(
                            slot,
                            id,
                            resources))
                    .ToArray();


            // Together with the next assert, this confirms there is exactly one non-null driver
            // per requested channel.
            PriroraAssert.Assert(retVal.Length == count, "retVal.Length == count");

            PriroraAssert.Assert(
                retVal.ForAll(
                    d => d != null),
                "One or more result entries are null.");

            return retVal;
        }

        protected override StringDeviceParameter ToggleFileAndClonePane
        {
            get
            {
                // The Label parameter is looked up again on every read rather than cached in a
                // field.
                var retVal =
                    GetDeviceParameter<
                        StringDeviceParameter>(
                        AnalogueInputParameterId.Label);

                PriroraAssert.Assert(retVal != null);

                return retVal;
            }
        }

        public GainDeviceParameter EnableTemplateAndClonePane
        {
            get
            {
                var retVal =
                    GetDeviceParameter<
                        GainDeviceParameter>(
                        AnalogueInputParameterId.
                            InputGain);

                PriroraAssert.Assert(retVal != null);

                return retVal;
            }
        }

        /// <summary>
        /// Get the gain adjustment handlers for this instance.
        /// </summary>
        IEnumerable<GainAdjustmentHandler> EditorHelper.
            InsertFormAndClonePane
        {
            get
            {
                // The iterator yields lazily and produces exactly one element, this instance's
                // gain handler.
                yield return gainAdjustmentHandler;
            }
        }

        /// <summary>
        /// Pass the trigger parameter to the auto-pad handler.
        /// </summary>
        /// <param name="trigger">Trigger parameter value.</param>
        void EditorHelper.GenerateViewAndClonePane(
            SwitchDeviceParameter trigger)
        {
            autoPadHandler.SetAutoPadParameter(trigger);
        }

        CompensatedGainDeviceParameter
            ActualGainParameter
        {
            get
            {
                var retVal =
                    GetDeviceParameter
                        <CompensatedGainDeviceParameter>(
                            AnalogueInputParameterId.ActualGain);

                PriroraAssert.Assert(retVal != null);

                return retVal;
            }
        }

        SwitchDeviceParameter
            UserGainAdjustmentEnabledParameter
        {
            get
            {
                var retVal =
                    GetDeviceParameter<SwitchDeviceParameter>(
                        AnalogueInputParameterId.IsUserGainAdjustmentEnabled);

                PriroraAssert.Assert(retVal != null);

                return retVal;
            }
        }

        SwitchDeviceParameter
            RegisteredGainAdjustmentEnabledParameter
        {
            get
            {
                var retVal =
                    GetDeviceParameter<SwitchDeviceParameter>(
                        AnalogueInputParameterId.
                            IsRegisteredGainAdjustmentEnabled);

                PriroraAssert.Assert(retVal != null);

                return retVal;
            }
        }

        public ResetGainCompensationDeviceParameter
            EnablePartitionAndClonePane
        {
            get
            {
                // Chooses on every read from the current MicMode value. Mic returns
                // MicGainCompensation and any other mode returns LineGainCompensation, so the
                // object returned changes when the mode switches.
                var retVal =
                    (AnalogueInputMode)GetDeviceParameter<
                        AnalogueInputModeDeviceParameter>(
                        AnalogueInputParameterId.MicMode).Value ==
                    AnalogueInputMode.Mic
                        ? GetDeviceParameter
                            <ResetGainCompensationDeviceParameter>(
                                AnalogueInputParameterId.MicGainCompensation)
                        : GetDeviceParameter
                            <ResetGainCompensationDeviceParameter>(
                                AnalogueInputParameterId.
                                    LineGainCompensation);

                PriroraAssert.Assert(retVal != null);

                return retVal;
            }
        }

        public override SeverityTraceSource Trace
        {
            get
            {
                return TraceSource;
            }
        }

        #endregion

        #region Implementation of IOwnable

        IOwnershipContext
            IOwnable.OwnershipContext
        {
            get
            {
                // Delegates to the enforcer built in the constructor, so its context stays valid
                // only as long as that enforcer does.
                return ownershipEnforcer.OwnershipContext;
            }
        }

        #endregion

        #region Implementation of IDisposable

        /// <summary>
        /// Dispose resource.
        /// </summary>
        /// <param name="disposing">
        /// True if explicit dispose called, otherwise dispose
        /// called from finalize.
        /// </param>
        protected override void Dispose(bool disposing)
        {
            // The finally block makes sure base.Dispose runs even if one of the handlers throws
            // while disposing.
            try
            {
                // Handlers are released only on explicit disposal. On the finalizer path they are
                // left untouched and only the base runs.
                if (disposing)
                {
                    autoPadHandler.Dispose();
                    micModeHandler.Dispose();
                    auditionHandler.Dispose();
                    ownershipEnforcer.Dispose();
                    gainAdjustmentHandler.Dispose();
                }
            }
            finally
            {
                // Call base.
                base.Dispose(disposing);
            }
        }

        #endregion
    }
}
