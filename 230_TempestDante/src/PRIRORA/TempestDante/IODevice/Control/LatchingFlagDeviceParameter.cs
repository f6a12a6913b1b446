/*
 * A boolean flag the device raises, which then latches. It starts read-only, becomes writable once
 * a received value turns it true, and refuses further device values while a confirmed true is
 * held. Writing any value locks it again and passes false to local processing instead of sending
 * anything. Current values, propagation checks and dependency detection are delegated to
 * SlavedToRenraTroDeviceComponentExtensions, using the value manager held here.
 */
using PRIRORA.IODevice.Control;
using PRIRORA.IODevice.Parameter;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.UtilsLib;

namespace PRIRORA.TempestDante.IODevice.Control
{
    [ParameterType(typeof(BoolParameter))]
    public sealed class LatchingFlagDeviceParameter : BoolDeviceParameter<bool>, ISupportsConMonValueManager
    {
        public sealed class Factory : ParameterFactory
        {
            public Factory() { }

            protected override DeviceParameter Build(ParameterContext context, object[] behaviours)
            {
                return new LatchingFlagDeviceParameter(context);
            }
        }

        #region Value Manager

        /// <summary>
        /// Set only through the explicit ISupportsConMonValueManager property and null until then;
        /// it is passed to each delegated lookup.
        /// </summary>
        private IConMonValueManager m_ValueManager;

        #endregion

        #region Constructor

        public LatchingFlagDeviceParameter(ParameterContext parameterContext) : base(parameterContext.Host)
        {
            Name = parameterContext.Name;
            // Read-only from the start, so nothing can be written until the device reports the
            // flag as set.
            UpdateReadOnly(this, true, true);
        }

        #endregion

        #region Overrides of ParameterInstance

        public override void BuildNetParameter()
        {
            NetParameter = new BoolParameter(Name, this);
        }

        #endregion

        #region Overrides of DeviceParameter

        public override bool ConvertFormattedValueToNativeValue(bool formattedValue, out bool nativeValue)
        {
            // Conversion to a native value always fails, so a formatted value never maps to
            // something to send.
            nativeValue = false;
            return false;
        }

        public override bool ConvertNativeValueToFormattedValue(bool nativeValue, out bool formattedValue)
        {
            formattedValue = nativeValue;
            return true;
        }

        public override bool ProcessNativeValue(object value, bool isValueFromBulkStatus)
        {
            // Once a confirmed true has been received, incoming values are refused, so later
            // device values cannot clear the flag.
            if (ReceivedAnyConfirmedValue && FormattedValue)
                return false;

            if (base.ProcessNativeValue(value, isValueFromBulkStatus))
            {
                if (this.FormattedValue)
                {
                    // Only a true value unlocks writing; an accepted false leaves the read-only
                    // state as it is.
                    UpdateReadOnly(this, false, true);
                }
            }
            else
            {
                return false;
            }
            return true;
        }

        #endregion

        #region Implementation of ISupportsConMonValueManager
        IConMonValueManager ISupportsConMonValueManager.ConMonValueManager
        {
            get { return m_ValueManager; }
            set { m_ValueManager = value; }
        }

        #endregion

        #region Overrides of DeviceParameter

        public override bool GetCurrentNativeValue(out bool nativeValue)
        {
            return SlavedToRenraTroDeviceComponentExtensions.Instance.GetCurrentNativeValue(((ISupportsConMonValueManager)this).ConMonValueManager, out nativeValue);
        }

        protected override bool SetValueInHost(bool formattedValue)
        {
            // The written value is ignored: the flag is locked again and false goes to the
            // single-argument ProcessNativeValue, whose result is discarded, so the set always
            // reports success.
            UpdateReadOnly(this, true, true);
            ProcessNativeValue(false);

            return true;
        }

        protected override bool ShouldPropagateReceivedNativeValue(bool nativeValue, bool isValueFromBulkStatus)
        {
            if (!SlavedToRenraTroDeviceComponentExtensions.Instance.ShouldPropagateReceivedNativeValue(nativeValue, this))
                return false;
            return base.ShouldPropagateReceivedNativeValue(nativeValue, isValueFromBulkStatus);
        }

        protected override bool IsFormattedValueSetViaDependency => SlavedToRenraTroDeviceComponentExtensions.Instance.GetCurrentRequestedValueIsFromDependencyThread(((ISupportsConMonValueManager)this).ConMonValueManager);

        #endregion
    }
}
