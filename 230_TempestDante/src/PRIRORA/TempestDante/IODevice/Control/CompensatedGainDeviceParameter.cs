/*
 * Represents a gain in decibels whose device reads, host writes and incoming-value checks all go
 * through SlavedToRenraTroDeviceComponentExtensions.Instance, which is handed the value manager
 * held here. Outgoing values are converted to native form before delegation. An incoming value
 * must pass both the extension's check and the base class check before it propagates. The value is
 * published as a FloatCompensatedGainParameter over the stored range.
 */
using System;
using PRIRORA.IODevice.Control;
using PRIRORA.IODevice.Parameter;
using PRIRORA.SolraLor.Parameters;

namespace PRIRORA.TempestDante.IODevice.Control
{
    [ParameterType(typeof(GainParameter))]
    public sealed class CompensatedGainDeviceParameter
        : DecibelValueDeviceParameter, ISupportsConMonValueManager
    {
        /// <summary>
        /// Null until assigned through the explicit ISupportsConMonValueManager property; every
        /// delegated call passes whatever is stored at that moment.
        /// </summary>
        IConMonValueManager valueManager;

        /// <summary>
        /// No native offset is passed, so formatted and native values coincide until
        /// UpdateNativeOffset changes the offset.
        /// </summary>
        public CompensatedGainDeviceParameter(
            ParameterContext context,
            DecibelRange range,
            float? initialValue = null)
            : 
            base(
                context,
                range,
                initialValue)
        {
            return;
        }

        IConMonValueManager ISupportsConMonValueManager.ConMonValueManager
        {
            get { return this.valueManager; }
            set { this.valueManager = value; }
        }

        public override void BuildNetParameter()
        {
            this.NetParameter =
                new FloatCompensatedGainParameter(
                    Name,
                    this,
                    Range);

            return;
        }

        /// <summary>
        /// Compares gains with DecibelUtils.GainsAreConsideredEqual rather than exact float
        /// equality.
        /// </summary>
        protected override bool AreConsideredEqual(
            float first,
            float second)
        {
            return DecibelUtils.GainsAreConsideredEqual(first, second);
        }

        public override bool GetCurrentNativeValue(out float nativeValue)
        {
            return SlavedToRenraTroDeviceComponentExtensions.Instance.GetCurrentNativeValue(
                ((ISupportsConMonValueManager)this).ConMonValueManager,
                out nativeValue);
        }

        /// <summary>
        /// Subtracts NativeOffset first, so with an offset of 2 a requested 10 dB reaches the host
        /// as 8. A failed conversion returns false before the host is contacted.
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
        /// The extension check runs first and short-circuits; the base check is consulted only if
        /// it passes.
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

        protected override bool IsFormattedValueSetViaDependency
        {
            get
            {
                return SlavedToRenraTroDeviceComponentExtensions.Instance.GetCurrentRequestedValueIsFromDependencyThread(
                    (this as ISupportsConMonValueManager)?.ConMonValueManager,
                    null);
            }
        }
    }
}
