/*
 * A pulse macro that resets device parameters when fired. A parameter qualifies when its value
 * manager is a RenraTroDeviceParameter with an Id whose ParameterId ParameterIdHelpers marks as
 * resettable; each qualifying parameter gets RequestResetValue. The host's own parameters are
 * covered first, then those of each attached Dante IO that hosts accessible parameters, with Owner
 * excluded only on the host itself.
 */
using System.Linq;
using PRIRORA.WelveZo;
using PRIRORA.IODevice.Control;
using PRIRORA.IODevice.Parameter;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.UtilsLib;

namespace PRIRORA.TempestDante.IODevice.Control
{
    public sealed class ResetDeviceMacroDeviceParameter : MacroDeviceParameter
    {
        #region Constructor

        public ResetDeviceMacroDeviceParameter(ParameterContext context) : base(context)
        {
            PriroraAssert.Assert(context != null);
            Name = context.Name;
        }

        #endregion

        #region Set Methods

        private ParameterId? GetParameterId(DeviceParameter parameter)
        {
            ISupportsConMonValueManager iSupportsConMonValueManager = parameter as ISupportsConMonValueManager;
            // An Id is only returned when the value manager is a RenraTroDeviceParameter
            // that has a non-null Id.
            if (iSupportsConMonValueManager != null && iSupportsConMonValueManager.ConMonValueManager is RenraTroDeviceParameter && ((RenraTroDeviceParameter)iSupportsConMonValueManager.ConMonValueManager).Id != null)
            {
                return ((RenraTroDeviceParameter)iSupportsConMonValueManager.ConMonValueManager).Id.ParameterId;
            }
            return null;
        }

        private bool IsResettable(DeviceParameter parameter)
        {
            // A parameter without a usable Id is never resettable, so ParameterIdHelpers is only
            // consulted with a real value.
            ParameterId? iD = GetParameterId(parameter);
            bool condition = iD != null;
            bool resettable = condition ? ParameterIdHelpers.IsResettable(iD.Value) : false;
            return condition && resettable;
        }

        private bool IsXmitBeats(DeviceParameter parameter)
        {
            ParameterId? iD = GetParameterId(parameter);
            // True only for the Owner id; a parameter with no Id is never treated as Owner.
            return iD != null && iD.Value == ParameterId.Owner;
        }

        private void ResetParameters(IHostsAccessibleDeviceParameters parameterHost, System.Func<DeviceParameter, bool> filter)
        {
            // The filter is handed to the host together with the reset action; the result of each
            // RequestResetValue is ignored.
            parameterHost.PerformActionOnDeviceParameters(parameter => parameter.RequestResetValue(), filter);
        }

        protected override void Fire()
        {
            IHostsAccessibleDeviceParameters hostsDeviceParameters = Host as IHostsAccessibleDeviceParameters;
            if (hostsDeviceParameters != null)
            {
                // On the device itself, the Owner parameters are excluded from the reset.
                ResetParameters(hostsDeviceParameters, IsResettableAndNotXmitBeats);

            }
            // This is not an else: a host implementing both interfaces resets its own parameters
            // and then those of its Dante IO.
            IHostsDanteDeviceIO hostsDanteDeviceIO = Host as IHostsDanteDeviceIO;
            if (hostsDanteDeviceIO != null)
            {
                // On attached Dante IO, every resettable parameter is reset, Owner
                // included.
                foreach (IHostsAccessibleDeviceParameters accessibleDeviceParameters in hostsDanteDeviceIO.DanteDeviceIO.OfType<IHostsAccessibleDeviceParameters>())
                {
                    ResetParameters(accessibleDeviceParameters, IsResettable);
                }
            }
        }


        #endregion

        private bool IsResettableAndNotXmitBeats(DeviceParameter parameter)
        {
            // For example, a resettable parameter with the Owner id gives true && false, so it is
            // left alone on the host.
            return IsResettable(parameter) && !IsXmitBeats(parameter);
        }

        #region Factory

        public sealed class Factory : ParameterFactory
        {
            public Factory() { }

            protected override DeviceParameter Build(ParameterContext context, object[] behaviours)
            {
                return new ResetDeviceMacroDeviceParameter(context);
            }
        }

        #endregion
    }
}
