/*
 * Abstract base for enum device parameters whose value reads, host writes and incoming-value
 * checks are delegated to SlavedToRenraTroDeviceComponentExtensions.Instance, together with a
 * value manager stored here. The name comes from the ParameterContext, and the host is passed to
 * the library base class.
 */
using System.Diagnostics.CodeAnalysis;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Control;
using PRIRORA.IODevice.Parameter;

namespace PRIRORA.TempestDante.IODevice.Control
{
    [SuppressMessage("Microsoft.Design", "CA1052", Justification = "Needs to be extended.")]
    [SuppressMessage("Microsoft.Design", "CA1006", Justification = "TEnum is what allows the user to not have to cast back and forth.")]
    [SuppressMessage("Microsoft.Usage", "CA2301", Justification = "We need to implement the scheme.")]
    [SuppressMessage("Microsoft.Serialization", "CA2229", Justification = "We need to implement the scheme.")]
    public abstract class EnumDeviceParameter<TEnum>
        :
        PRIRORA.IODevice.Parameter.EnumDeviceParameter<TEnum>,
        ISupportsConMonValueManager
        where TEnum : struct
    {
        /// <summary>
        /// Assigned only through the explicit interface property. It is null until then and is
        /// passed as-is to every delegated call.
        /// </summary>
        IConMonValueManager valueManager;

        protected EnumDeviceParameter(
            ParameterContext context)
            :
            base(context.Host)
        {
            this.Name = context.Name;

            return;
        }

        IConMonValueManager ISupportsConMonValueManager.ConMonValueManager
        {
            get { return this.valueManager; }
            set { this.valueManager = value; }
        }

        /// <summary>
        /// Reports whatever the extension returns for the stored manager, including its success
        /// flag.
        /// </summary>
        public override bool GetCurrentNativeValue(out TEnum nativeValue)
        {
            return SlavedToRenraTroDeviceComponentExtensions.Instance.GetCurrentNativeValue(
                ((ISupportsConMonValueManager)this).ConMonValueManager,
                out nativeValue);
        }

        /// <summary>
        /// Unlike the decibel parameters, the formatted enum value goes to the host unconverted.
        /// </summary>
        protected override bool SetValueInHost(TEnum formattedValue)
        {
            return SlavedToRenraTroDeviceComponentExtensions.Instance.SetValueInHost(
                this,
                ((ISupportsConMonValueManager)this).ConMonValueManager,
                formattedValue);
        }

        /// <summary>
        /// Rejection by the extension stops propagation immediately; otherwise the base class
        /// decides.
        /// </summary>
        protected override bool ShouldPropagateReceivedNativeValue(
            TEnum nativeValue,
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
        /// Evaluated from the current value manager on each access, and the second argument is
        /// always null.
        /// </summary>
        protected override bool IsFormattedValueSetViaDependency =>
            SlavedToRenraTroDeviceComponentExtensions.Instance.GetCurrentRequestedValueIsFromDependencyThread(
                (this as ISupportsConMonValueManager)?.ConMonValueManager,
                null);
    }
}
