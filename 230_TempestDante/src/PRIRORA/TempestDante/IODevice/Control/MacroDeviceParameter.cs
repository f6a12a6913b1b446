/*
 * A base for one-shot pulse actions: a set of true runs the subclass's Fire, false is refused, and
 * the value always reads as false. When the host is a DanteDeviceDriver, Fire is bracketed by
 * StartBuffering and StopBuffering calls on its ConMonDevice, both issued through
 * ExtractMenuAndAddCommand. Otherwise Fire runs without them.
 */
using PRIRORA.DanteDotNet.ConMon;
using PRIRORA.WelveZo;
using PRIRORA.IODevice.Control;
using PRIRORA.IODevice.Parameter;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Parameters;

namespace PRIRORA.TempestDante.IODevice.Control
{
    public abstract class MacroDeviceParameter : BoolDeviceParameter<bool>
    {
        #region Fields

        /// <summary>
        /// Null when the host is not a DanteDeviceDriver or after disposal; the buffering calls are
        /// then skipped, but Fire still runs.
        /// </summary>
        private ConMonDeviceHost m_ConMonHost;

        #endregion

        #region Constructor

        protected MacroDeviceParameter(ParameterContext context) : base(context.Host)
        {
            DanteDeviceDriver device = context.Host as DanteDeviceDriver;
            if (device != null)
                m_ConMonHost = device.ConMonDeviceHost;
        }

        #endregion

        #region Set Methods

        protected abstract void Fire();

        private void PerformOnConMonDevice<TReturnType>(System.Func<ConMonDevice, TReturnType> action)
        {
            // The field is read once, so the null check and the call use the same reference even
            // if Dispose clears the field meanwhile.
            ConMonDeviceHost conMon = m_ConMonHost;
            if (conMon != null)
            {
                conMon.ExtractMenuAndAddCommand(action);
            }
        }

        #endregion

        #region Overrides of ParameterInstance

        public sealed override void BuildNetParameter()
        {
            NetParameter = new PulseParameter(Name, this);    
        }

        #region Overrides of DeviceParameter

        public sealed override bool ConvertFormattedValueToNativeValue(bool formattedValue, out bool nativeValue)
        {
            nativeValue = formattedValue;
            return true;
        }

        public sealed override bool ConvertNativeValueToFormattedValue(bool nativeValue, out bool formattedValue)
        {
            formattedValue = nativeValue;
            return true;
        }

        #endregion

        #region Overrides of DeviceParameter<bool,bool>

        /// <summary>
        /// Always false, so the pulse never appears to stay on after firing.
        /// </summary>
        public override bool FormattedValue => false;

        #endregion

        #region Overrides of DeviceParameter

        public sealed override bool GetCurrentNativeValue(out bool nativeValue)
        {
            nativeValue = false;
            return true;
        }

        #endregion

        #region Overrides of DeviceParameter<bool,bool>

        public sealed override bool RequestSet(bool value)
        {
            // RequestSet(false) returns false at once without touching the host; only true reaches
            // SetValueInHost.
            return value && SetValueInHost(true);
        }

        protected sealed override bool SetValueInHost(bool formattedValue)
        {
            if (!formattedValue)
                return false;

            PerformOnConMonDevice(StartConMonBuffering);
            try
            {
                Fire();
            }
            finally
            {
                // This runs in finally, so buffering is stopped even when Fire throws.
                PerformOnConMonDevice(StopConMonBuffering);
            }
            return true;
        }
        #endregion

        #region Overrides of DeviceParameter

        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    m_ConMonHost = null;
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        #endregion

        #endregion

        private bool StartConMonBuffering(ConMonDevice device)
        {
            return device.StartBuffering(this);
        }

        private bool StopConMonBuffering(ConMonDevice device)
        {
            return device.StopBuffering(this);
        }
    }
}
