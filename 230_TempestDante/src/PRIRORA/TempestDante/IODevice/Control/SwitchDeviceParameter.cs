/*
 * A bool parameter whose value is held by an IConMonValueManager set through the explicit
 * interface property. Reads, host sets, propagation checks and dependency detection go to the
 * shared SlavedToRenraTroDeviceComponentExtensions instance. Until a manager is assigned, reads
 * and host sets report failure.
 */
using PRIRORA.WelveZo.Device;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.IODevice.Control;
using PRIRORA.IODevice.Parameter;

namespace PRIRORA.TempestDante.IODevice.Control
{
    [ParameterType(typeof(BoolParameter))]
    public class SwitchDeviceParameter : BoolDeviceParameter, ISupportsConMonValueManager
    {
        #region Constructors

        public SwitchDeviceParameter(ParameterContext context, bool defaultValue = false) : base(context)
        {
            Name = context.Name;
            // The starting value comes from defaultValue, which is false unless the caller
            // overrides it.
            InitialiseFormattedValue(defaultValue);
        }

        #endregion

        IConMonValueManager ISupportsConMonValueManager.ConMonValueManager
        {
            get
            {
                return conMonValueManager;
            }
            set
            {
                conMonValueManager = value;
            }
        }
        private IConMonValueManager conMonValueManager;

        public override bool GetCurrentNativeValue(out bool nativeValue)
        {
            return SlavedToRenraTroDeviceComponentExtensions.Instance.GetCurrentNativeValue(
                ((ISupportsConMonValueManager)this).ConMonValueManager, out nativeValue);
        }

        protected override bool SetValueInHost(bool formattedValue)
        {
            // With a manager present this returns its RequestSetState result and pushes the new
            // state out at once.
            return SlavedToRenraTroDeviceComponentExtensions.Instance.SetValueInHost(this, ((ISupportsConMonValueManager)this).ConMonValueManager, formattedValue);
        }

        protected override bool ShouldPropagateReceivedNativeValue(bool nativeValue, bool isValueFromBulkStatus)
        {
            // A value the manager declines is dropped before the base rule is consulted; both
            // checks must pass for it to propagate.
            if (!SlavedToRenraTroDeviceComponentExtensions.Instance.ShouldPropagateReceivedNativeValue(nativeValue, this))
            {
                return false;
            }

            bool shouldPropagate =
                base.ShouldPropagateReceivedNativeValue(nativeValue, isValueFromBulkStatus);
            return shouldPropagate;
        }

        protected override bool IsFormattedValueSetViaDependency
        {
            get
            {
                // Without a manager, or without a recorded dependency thread, this is false.
                return SlavedToRenraTroDeviceComponentExtensions.Instance.GetCurrentRequestedValueIsFromDependencyThread(((ISupportsConMonValueManager)this).ConMonValueManager);
            }
        }
    }

}
