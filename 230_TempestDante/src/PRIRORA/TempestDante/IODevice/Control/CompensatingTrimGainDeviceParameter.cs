/*
 * Represents a trim gain in decibels that routes reads, host writes and incoming-value checks
 * through SlavedToRenraTroDeviceComponentExtensions.Instance, passing its own value manager. It
 * also carries a default null offset, fixed at construction. That offset is handed, with the name
 * and range, to the FloatCompensatingTrimGainParameter built for the network.
 */
using System;
using PRIRORA.IODevice.Control;
using PRIRORA.IODevice.Parameter;
using PRIRORA.SolraLor.Parameters;

namespace PRIRORA.TempestDante.IODevice.Control
{
    [ParameterType(typeof(GainParameter))]
    public sealed class CompensatingTrimGainDeviceParameter
         : DecibelValueDeviceParameter,
           ISupportsConMonValueManager
    {
        IConMonValueManager valueManager;
        /// <summary>
        /// Kept apart from the base NativeOffset: it is never applied in value conversion here and
        /// is only passed to the network parameter.
        /// </summary>
        float defaultNullOffset;

        /// <summary>
        /// defaultNullOffset defaults to 0 and is not forwarded to the base constructor, so
        /// NativeOffset starts at 0.
        /// </summary>
        public CompensatingTrimGainDeviceParameter(
            ParameterContext context,
            DecibelRange range,
            float? initialValue = null,
            float defaultNullOffset = 0f)
            : base(
                context,
                range,
                initialValue)
        {
            DefaultNullOffset = defaultNullOffset;
        }

        IConMonValueManager ISupportsConMonValueManager.ConMonValueManager
        {
            get { return this.valueManager; }
            set { this.valueManager = value; }
        }

        public float DefaultNullOffset
        {
            get { return defaultNullOffset; }
            private set { defaultNullOffset = value; }
        }

        public override void BuildNetParameter()
        {
            NetParameter = new FloatCompensatingTrimGainParameter(Name, this, Range, DefaultNullOffset);

            return;
        }
        
        protected override bool AreConsideredEqual(
            float first,
            float second)
        {
            return DecibelUtils.GainsAreConsideredEqual(first, second);
        }

        public override bool GetCurrentNativeValue(out float nativeValue)
        {
            return SlavedToRenraTroDeviceComponentExtensions.Instance.GetCurrentNativeValue(
                ((ISupportsConMonValueManager) this).ConMonValueManager,
                out nativeValue);
        }

        /// <summary>
        /// Converts to native form by subtracting NativeOffset before delegating. A failed
        /// conversion returns false without contacting the host.
        /// </summary>
        protected override bool SetValueInHost(float formattedValue)
        {
            float nativeValue;

            if (!this.ConvertFormattedValueToNativeValue(formattedValue, out nativeValue))
                return false;

            return SlavedToRenraTroDeviceComponentExtensions.Instance.SetValueInHost(
                this,
                ((ISupportsConMonValueManager)this).ConMonValueManager,
                nativeValue);
        }

        /// <summary>
        /// Both the extension check and the base check must accept the value, and the extension is
        /// asked first.
        /// </summary>
        protected override bool ShouldPropagateReceivedNativeValue(
            float nativeValue,
            bool isValueFromBulkStatus)
        {
            if (!SlavedToRenraTroDeviceComponentExtensions.Instance.ShouldPropagateReceivedNativeValue(
                nativeValue,
                this))
                return false;

            return base.ShouldPropagateReceivedNativeValue(
                nativeValue,
                isValueFromBulkStatus);
        }

        /// <summary>
        /// Answered by the extension from the stored value manager, which may still be null. The
        /// second argument is always null.
        /// </summary>
        protected override bool IsFormattedValueSetViaDependency =>
            SlavedToRenraTroDeviceComponentExtensions.Instance.GetCurrentRequestedValueIsFromDependencyThread(
                (this as ISupportsConMonValueManager)?.ConMonValueManager,
                null);
    }
}
