/*
 * A pulse macro that removes the host's name by calling RequestRemoveName(null) on a named host.
 * It stays read-only while that name is null or empty, so it can only fire when there is a name to
 * remove. Name updates are watched only once the host's device parameters are ready, and
 * DeviceParametersReadyChanged is awaited first when they are not.
 */
using System;
using PRIRORA.WelveZo;
using PRIRORA.IODevice.Control;
using PRIRORA.IODevice.Parameter;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.UtilsLib;

namespace PRIRORA.TempestDante.IODevice.Control
{
    public sealed class ResetLabelMacroDeviceParameter : MacroDeviceParameter
    {
        public sealed class Factory : ParameterFactory
        {
            public Factory() { }

            protected override DeviceParameter Build(ParameterContext context, object[] behaviours)
            {
                return new ResetLabelMacroDeviceParameter(context);
            }
        }
        #region Constructor

        public ResetLabelMacroDeviceParameter(ParameterContext context) : base(context)
        {
            PriroraAssert.Assert(context != null);
            Name = context.Name;

            // A host that does not host accessible parameters gets no name watching, so the
            // read-only state is never updated by this class.
            IHostsAccessibleDeviceParameters paramHost = Host as IHostsAccessibleDeviceParameters;
            if (paramHost != null)
            {
                if (paramHost.DeviceParametersReady)
                {
                    RegisterForNameUpdates();
                }
                else
                {
                    paramHost.DeviceParametersReadyChanged += OnDeviceParametersReadyChanged;
                }
            }
        }

        #endregion

        private void OnDeviceParametersReadyChanged(object sender, EventArgs e)
        {
            IHostsAccessibleDeviceParameters paramHost = sender as IHostsAccessibleDeviceParameters;
            if (paramHost != null)
            {
                // The handler removes itself before registering, so a further ready change does
                // not subscribe OnNameUpdated a second time.
                paramHost.DeviceParametersReadyChanged -= OnDeviceParametersReadyChanged;
            }
            RegisterForNameUpdates();
        }

        private void RegisterForNameUpdates()
        {
            INamed namedHost = Host as INamed;
            if (namedHost != null && namedHost.NameParameter != null)
            {
                namedHost.NameParameter.ValueUpdated += OnNameUpdated;
            }

            // The state is applied straight away, so it reflects the current name without waiting
            // for the next update.
            UpdateReadOnlyState();
        }

        private void OnNameUpdated(object sender, ParameterValueUpdatedEventArgs<string> e)
        {
            UpdateReadOnlyState();
        }

        private void UpdateReadOnlyState()
        {
            INamed namedHost = Host as INamed;
            if (namedHost != null)
            {
                // A null NameParameter, a null name or "" makes the macro read-only, while any
                // non-empty name leaves it writable.
                UpdateReadOnly(this, namedHost.NameParameter?.FormattedValue == null || namedHost.NameParameter.FormattedValue.Length == 0, true);
            }
        }

        #region Set Methods

        protected override void Fire()
        {
            INamed namedHost = Host as INamed;
            if (namedHost != null)
            {
                namedHost.RequestRemoveName(null);
            }
        }
        #endregion
    }
}
