/*
 * Device parameter that exposes a domain owner as a name string, while its native value is an
 * Owner. To turn a string into an Owner, the name is validated and then resolved to an id through
 * the injected OwnershipResolver. To turn an Owner back into a string, its Name is used. Reading
 * the current value, detecting dependency-driven sets, writing to the host and filtering received
 * values are all delegated to SlavedToRenraTroDeviceComponentExtensions.Instance. Each delegated
 * call is passed the ConMonValueManager set through ISupportsConMonValueManager. The nested
 * Factory hands its single resolver to every parameter it builds.
 */
using PRIRORA.WelveZo.Device;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.IODevice.Control;
using PRIRORA.IODevice.Parameter;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.TempestDante.IODevice.Control;

namespace PRIRORA.TempestDante.IODevice.Ownership.Control
{
    /// <summary>
    /// Parameter type for Owner Name.
    /// </summary>
    [ParameterType(typeof(OwnerNameParameter))]
    public sealed class OwnerNameDeviceParameter : DeviceParameter<Owner, string>, ISupportsConMonValueManager
    {
        private readonly OwnershipResolver ownershipResolver;

        public override string AcceptedValues => string.Empty;

        public sealed class Factory : ParameterFactory
        {
            private readonly OwnershipResolver ownershipResolver;

            public Factory(OwnershipResolver ownershipResolver) { this.ownershipResolver = ownershipResolver; }

            protected override DeviceParameter Build(ParameterContext context, object[] behaviours) { return new OwnerNameDeviceParameter(context, ownershipResolver); }
        }

        public OwnerNameDeviceParameter(ParameterContext context, OwnershipResolver ownershipResolver) :
            base(context.Host)
        {
            this.ownershipResolver = ownershipResolver;
            Name = context.Name;
            // The initial empty name goes through SetValue to RequestSet while ConMonValueManager
            // is still null.
            SetValue(string.Empty);
        }

        /// <summary>
        /// Explicit interface auto-property. It is null until assigned from outside, and the
        /// delegating members below read it through a cast.
        /// </summary>
        IConMonValueManager ISupportsConMonValueManager.ConMonValueManager { get; set; }

        /// <summary>
        /// Every Owner built by this parameter gets this level.
        /// </summary>
        public const uint OwnerLevel = 0;

        public override void BuildNetParameter() { NetParameter = new OwnerNameParameter(Name, this); }

        /// <summary>
        /// A null value is rejected without calling RequestSet.
        /// </summary>
        protected override bool SetValue(string paramValue) { return paramValue != null && RequestSet(paramValue); }

        /// <summary>
        /// string.Equals on two strings is an ordinal, case-sensitive comparison, so "Desk" and
        /// "desk" count as different values.
        /// </summary>
        protected override bool AreConsideredEqual(string first, string second) { return string.Equals(first, second); }

        public override bool ConvertFormattedValueToNativeValue(string formattedValue, out Owner nativeValue) {
            nativeValue = null;

            string name = formattedValue;
            // Null or empty input fails. A non-empty string that is not a valid name becomes
            // OwnerName.None and is still resolved, so it succeeds only if the resolver returns an
            // id for None.
            if (string.IsNullOrEmpty(name)) return false;

            OwnerName ownerName = OwnerName.StringDefinesValidName(name) ? new OwnerName(name) : OwnerName.None;

            var ownerId = ownershipResolver.Resolve(ownerName);
            if (ownerId == null) return false;

            nativeValue = new Owner(ownerId, ownerName, OwnerLevel);
            return true;
        }

        public override bool ConvertNativeValueToFormattedValue(Owner nativeValue, out string formattedValue) {
            // A null owner becomes an empty string, so this direction always reports success.
            formattedValue = nativeValue != null ? nativeValue.Name.ToString() : string.Empty;
            return true;
        }

        public override bool GetCurrentNativeValue(out Owner nativeValue) { return SlavedToRenraTroDeviceComponentExtensions.Instance.GetCurrentNativeValue(((ISupportsConMonValueManager)this).ConMonValueManager, out nativeValue); }

        protected override bool IsFormattedValueSetViaDependency => SlavedToRenraTroDeviceComponentExtensions.Instance.GetCurrentRequestedValueIsFromDependencyThread(((ISupportsConMonValueManager)this).ConMonValueManager, null);

        /// <summary>
        /// Conversion runs first, so an empty name, or one the resolver cannot map, never reaches
        /// the host.
        /// </summary>
        protected override bool SetValueInHost(string formattedValue) {
            if (!ConvertFormattedValueToNativeValue(formattedValue, out var newOwner)) return false;

            return SlavedToRenraTroDeviceComponentExtensions.Instance.SetValueInHost(this, ((ISupportsConMonValueManager)this).ConMonValueManager, newOwner);
        }

        /// <summary>
        /// The shared check runs first and short-circuits. A value propagates only when both the
        /// shared check and the base check pass.
        /// </summary>
        protected override bool ShouldPropagateReceivedNativeValue(Owner nativeValue, bool isValueFromBulkStatus) {
            if (!SlavedToRenraTroDeviceComponentExtensions.Instance.ShouldPropagateReceivedNativeValue(nativeValue, this)) return false;
            return base.ShouldPropagateReceivedNativeValue(nativeValue, isValueFromBulkStatus);
        }
    }
}
