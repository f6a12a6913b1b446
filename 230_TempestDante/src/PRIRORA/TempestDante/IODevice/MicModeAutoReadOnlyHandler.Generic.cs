using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.WelveZo;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Control;
using PRIRORA.IODevice.Parameter;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.JalveVik.Annotations;
using PRIRORA.UtilsLib;
using JetBrains.Annotations;

namespace PRIRORA.TempestDante.IODevice
{
    /// <summary>
    /// Handles the availability of parameters with read-only applications in
    /// microphone mode.
    /// </summary>
    public sealed class MicModeAutoReadOnlyHandler<TParameterId> : HardwareObject
        where TParameterId : struct
    {
        //
        // ReSharper disable StaticFieldInGenericType
        // - This is valid when static state is tied to a specific type of enumerated parameter.
        //
        
        /// <summary>
        /// Device parameter IDs of read-only parameters affected by the microphone mode.
        /// </summary>
        private static readonly HashSet<TParameterId> parameterIdsOfMicModeOnlyParameters =
            new HashSet<TParameterId>(AttributeHelpers.GetFromEnumEntries<TParameterId, MicModeOnlyAttribute>()
                .Where(item => item.Value != null)
                .Select(item => item.Key)
                .ToArray());

        /// <summary>
        /// The parameter ID of the device parameter that provides the analogue input mode.
        /// </summary>
        private static readonly TParameterId microphoneModeProvidingParameterId;

        //
        // ReSharper restore StaticFieldInGenericType
        //

        /// <summary>
        /// The <see cref="Parameter"/> device parameter that provides the microphone mode.
        /// </summary>
        private readonly Control.EnumDeviceParameter<AnalogueInputMode> microphoneModeProvidingParameter;

        /// <summary>
        /// The parameters that are affected by this class.
        /// </summary>
        private readonly DeviceParameter[] readOnlyAffectedParameters;

        /// <summary>
        /// Determines certain statically-referenced data at runtime.
        /// </summary>
        static MicModeAutoReadOnlyHandler()
        {
            try
            {
                // First enum entry carrying ProvidesAnalogueInputModeAttribute wins; later
                // attributed entries are ignored. First() throws when none is attributed, which
                // the catch below turns into an assertion.
                microphoneModeProvidingParameterId = AttributeHelpers
                    .GetFromEnumEntries<TParameterId, ProvidesAnalogueInputModeAttribute>()
                    .Where(item => item.Value != null)
                    .Select(entry => entry.Key)
                    .First();
            }
            catch (InvalidOperationException)
            {
                // If the assertion does not halt execution, the ID keeps its default value and the
                // constructor's lookup then fails with an ArgumentException.
                PriroraAssert.Assert(false,
                    "At least one entry in the parameter ID enum must be attributed as " +
                    typeof(ProvidesAnalogueInputModeAttribute));
            }
        }

        /// <summary>
        /// Initialises a new instance of
        /// <see cref="MicModeAutoReadOnlyHandler{TParameterId}"/> on the specified
        /// <paramref name="parametersProvider"/>.
        /// </summary>
        /// <exception cref="ArgumentException">
        /// <paramref name="parametersProvider"/> has no parameter of the ID stored in
        /// <see cref="MicModeAutoReadOnlyHandler{TParameterId}.microphoneModeProvidingParameterId"/>
        /// .
        /// </exception>
        public MicModeAutoReadOnlyHandler([NotNull] IHostsAccessibleDeviceParameters<TParameterId> parametersProvider)
        {
            // The lookup yields null both when the ID is absent and when the parameter is not an
            // enum parameter of AnalogueInputMode, since GetDeviceParameter casts with "as".
            this.microphoneModeProvidingParameter = parametersProvider
                .GetDeviceParameter<Control.EnumDeviceParameter<AnalogueInputMode>>(
                    microphoneModeProvidingParameterId);

            if (this.microphoneModeProvidingParameter == null)
            {
                throw new ArgumentException(
                    $"{microphoneModeProvidingParameterId} must be associated with one provided parameter",
                    nameof(parametersProvider));
            }

            // Taken once at construction; parameters added to the provider later are never
            // tracked.
            this.readOnlyAffectedParameters = PartitionAffectedParameters(parametersProvider);

            // With no affected parameters there is nothing to update, so no handler is attached
            // and Dispose only detaches a handler that was never added, which is harmless.
            if (this.readOnlyAffectedParameters.Length == 0)
            {
                return;
            }

            // Only later mode changes are handled; the read-only state is not set from the current
            // mode here.
            this.microphoneModeProvidingParameter.PreviewValueUpdated += HandleMicModeChange;
        }

        /// <summary>
        /// Separates those device parameters which are affected by changes to the
        /// microphone mode
        /// from those that are not.
        /// </summary>
        /// <param name="parametersProvider">
        /// Provides the device parameters to be partitioned.
        /// </param>
        /// <returns>
        /// Those of <paramref name="parametersProvider"/>' parameters whose IDs are part of
        /// <see cref="parameterIdsOfMicModeOnlyParameters"/>.
        /// </returns>
        [MustUseReturnValue("For determining parameters which must be updated at a later point")]
        private static DeviceParameter[] PartitionAffectedParameters(
            [NotNull] IHostsAccessibleDeviceParameters<TParameterId> parametersProvider)
        {
            EnumeratedParametersCollection<TParameterId> parameters = parametersProvider.ParametersById;

            IEnumerable<KeyValuePair<TParameterId, DeviceParameter>> parameterEntriesOfMicModeOnlyParameters =
                parameters
                    .Where(entry => parameterIdsOfMicModeOnlyParameters.Contains(entry.Key));

            return parameterEntriesOfMicModeOnlyParameters
                .Select(entry => entry.Value)
                .ToArray();
        }

        /// <summary>
        /// Reconfigures all whose <see cref="readOnlyAffectedParameters"/> available
        /// state based on the
        /// specified <paramref name="microphoneMode"/> value.
        /// </summary>
        private void HandleMicModeEntry(AnalogueInputMode microphoneMode)
        {
            // Every mode other than Line counts as a mic mode, so any newly added
            // enum value is treated as mic mode by default.
            bool micModeInvolvesDedicatedMicXlr = microphoneMode != AnalogueInputMode.Line;

            foreach (DeviceParameter micModeOnlyDeviceParameter in this.readOnlyAffectedParameters)
            {
                // The mode parameter is passed as the reason key, so this read-only reason is
                // tracked apart from others such as the IsOnline one.
                micModeOnlyDeviceParameter.UpdateReadOnly(
                    this.microphoneModeProvidingParameter,
                    !micModeInvolvesDedicatedMicXlr,
                    true);
            }
        }

        /// <summary>
        /// Event handler for the
        /// <see cref="DeviceParameter{TValue,TValueIgnoringHardwareTransform}.PreviewValueUpdated"/>
        /// event of the mic mode
        /// device parameter.
        /// </summary>
        private void HandleMicModeChange(object sender, ParameterValueEventArgs<AnalogueInputMode> eventArgs)
        {
            HandleMicModeEntry(eventArgs.Value);
        }

        /// <summary>
        /// Releases all unmanaged resources and those managed resources
        /// distinctly managed by this instance.
        /// </summary>
        /// <param name="disposing">
        /// Indicates whether this instance is being explicitly disposed.
        /// </param>
        /// <inheritdoc />
        protected override void Dispose(Boolean disposing)
        {
            try
            {
                // On finalisation the handler is not detached, since the mode parameter may
                // already have been collected.
                if (!disposing)
                {
                    return;
                }

                this.microphoneModeProvidingParameter.PreviewValueUpdated -= HandleMicModeChange;
            }
            finally
            {
                // Runs in finally so the base class is disposed even if detaching throws.
                base.Dispose(disposing);
            }
        }
    }
}
