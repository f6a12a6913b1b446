/*
 * Implements the behaviour shared by both ZenleLin drivers. Parameter building creates every
 * device parameter, sets up the RenraTro builder and keeps references to the GPIO-fitted switch
 * and the three GPO ownership macros. Once IO is built and registered, the driver subscribes to
 * the switch and hands the GPO ownership contexts to the macros. From then on, switch events set
 * the connection state of the GPI sub-host, and dispose removes those subscriptions. Subscription
 * and attachment both use fields set by BuildDeviceParameters, so that method has to run first.
 */
namespace PRIRORA.ZenleLin.Driver
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using PRIRORA.WelveZo.Ownership;
    using PRIRORA.IODevice;
    using PRIRORA.IODevice.Control;
    using PRIRORA.IODevice.Parameter;
    using PRIRORA.SolraLor;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.SolraLor.Parameters;
    using PRIRORA.TempestDante.IODevice;
    using PRIRORA.TempestDante.IODevice.Construction;
    using PRIRORA.TempestDante.IODevice.Control;
    using PRIRORA.TempestDante.IODevice.Ownership;
    using PRIRORA.TempestDante.IODevice.Ownership.Control;
    using PRIRORA.UtilsLib;
    using PRIRORA.ZenleLin.Driver.Construction;

    /// <summary>
    /// Shared driver for both unit models: owns the device parameters, the three ownership macros
    /// and the switch that connects or disconnects the GPI sub-host.
    /// </summary>
    internal abstract class ZenleLinDeviceDriverBase
        : PriroraDanteDeviceDriver, IOwnable
    {
        private LocalOwnershipEnforcer ownershipEnforcer;

        private List<DeviceParameter> deviceParameters;

        private IBuildsRenraTroDeviceParameters renraTroParametersBuilder;

        private SwitchDeviceParameter connectionSwitch;

        private OwnershipMacroDeviceParameter firstOwnershipMacro;

        private OwnershipMacroDeviceParameter secondOwnershipMacro;

        private OwnershipMacroDeviceParameter thirdOwnershipMacro;

        private LocalOwnershipStateDeviceParameter localOwnershipState;

        internal ZenleLinDeviceDriverBase(
            IHostsDevices host,
            ushort indexOnHost)
            : base(host, indexOnHost)
        {
            // Checked only after base construction, which has already received host.
            PriroraAssert.Assert(host != null);
        }

        IOwnershipContext IOwnable.OwnershipContext => this.ownershipEnforcer.OwnershipContext;

        public override string ParameterNamePrefix => "ZenleLin.Device.";

        public override IBuildsRenraTroDeviceParameters GetRenraTroDeviceParametersBuilder()
        {
            return this.renraTroParametersBuilder;
        }

        protected override LocalOwnershipStateDeviceParameter LocalOwnershipParameter => this.localOwnershipState;

        protected override DeviceIOBuilder GetGpiChannelsBuilder()
        {
            return new GpiChannelsBuilder();
        }

        /// <summary>
        /// Builds the device parameters through the registered factories and picks the ones the
        /// driver handles by id: the GPIO-fitted switch and the three GPO ownership macros.
        /// </summary>
        protected override void BuildDeviceParameters()
        {
            // The builder returns the parameters keyed by DeviceParameterId; every value is kept
            // in the list, and later steps skip null entries with WhereNotNull.
            var parameters = ParameterRangeBuilder.Instance.BuildParameters<DeviceParameterId>(this);
            this.deviceParameters = parameters.Values.ToList();
            // Only the non-null parameters get the state propagation policy.
            this.deviceParameters.WhereNotNull().ConfigureStatePropagationPolicy();
            this.renraTroParametersBuilder = new RenraTroDeviceParametersBuilder<DeviceParameterId>(parameters);

            // The as casts leave a field null when the built parameter has another type; every
            // later user of these fields checks for null and skips it.
            this.connectionSwitch = parameters[DeviceParameterId.GpioFitted] as SwitchDeviceParameter;
            this.firstOwnershipMacro = parameters[DeviceParameterId.OwnAllUnownedGpos] as OwnershipMacroDeviceParameter;
            this.secondOwnershipMacro = parameters[DeviceParameterId.OwnOrTakeAllGpos] as OwnershipMacroDeviceParameter;
            this.thirdOwnershipMacro = parameters[DeviceParameterId.ReleaseAllOwnedGpos] as OwnershipMacroDeviceParameter;

            base.BuildDeviceParameters();
        }

        protected override void HandleBuiltAndRegisteredIO()
        {
            // Subscribing recomputes nothing: the sub-host connection changes only when the switch
            // later raises ValueUpdated or IsEnabledChanged.
            this.SubscribeConnectionSwitch();
            this.RegisterOwnershipContexts();
            base.HandleBuiltAndRegisteredIO();
        }

        protected override void AttachDeviceParameters(Host netHost)
        {
            // Base parameters are attached first, then each non-null parameter built by this
            // driver, in list order.
            base.AttachDeviceParameters(netHost);
            foreach (var parameter in this.deviceParameters.WhereNotNull())
            {
                this.AttachParameter(parameter);
            }
        }

        /// <summary>
        /// Each macro present receives the ownership contexts of every IO in the GPO ownership
        /// domain; IO that is not IOwnable is left out.
        /// </summary>
        private void RegisterOwnershipContexts()
        {
            // Absent macros are dropped, so when none are present the loop below does nothing and
            // the collected contexts go unused.
            var macros = new[]
            {
                this.firstOwnershipMacro,
                this.secondOwnershipMacro,
                this.thirdOwnershipMacro,
            }.WhereNotNull().ToArray();
            // Only IO whose OwnershipDomainId is Gpo contributes, and GpiOutput reports that
            // domain.
            var contexts = this.DanteDeviceIO.Where(io => io.OwnershipDomainId == DomainId.Gpo)
                .OfType<IOwnable>()
                .Select(ownable => ownable.OwnershipContext).ToArray();
            // Every macro receives the same contexts array.
            foreach (var macro in macros)
            {
                macro.RegisterOwnershipContexts(contexts);
            }
        }

        private void SubscribeConnectionSwitch()
        {
            // Reads the field once into a local, so the null check and both subscriptions use the
            // same instance.
            var connectionSwitch = this.connectionSwitch;
            if (connectionSwitch == null)
            {
                return;
            }

            connectionSwitch.ValueUpdated += this.OnConnectionSwitchValueUpdated;
            connectionSwitch.IsEnabledChanged += this.OnConnectionSwitchEnabledChanged;
        }

        /// <summary>
        /// Mirrors SubscribeConnectionSwitch and is called only from Dispose.
        /// </summary>
        private void UnsubscribeConnectionSwitch()
        {
            var connectionSwitch = this.connectionSwitch;
            if (connectionSwitch == null)
            {
                return;
            }

            connectionSwitch.ValueUpdated -= this.OnConnectionSwitchValueUpdated;
            connectionSwitch.IsEnabledChanged -= this.OnConnectionSwitchEnabledChanged;
        }

        /// <summary>
        /// Does nothing unless both the switch and the GPI sub-host collection exist.
        /// </summary>
        private void UpdateSubHostConnection()
        {
            var connectionSwitch = this.connectionSwitch;
            var collection = this.GetDeviceIOCollection(SubHostId.Gpi);
            if (connectionSwitch != null && collection != null)
            {
                // A disabled switch leaves the sub-host connected whatever its value, while an
                // enabled switch connects it only when its value is true; for example, IsEnabled
                // true with FormattedValue false gives IsConnected false.
                collection.SubHost.IsConnected = !connectionSwitch.IsEnabled || connectionSwitch.FormattedValue;
            }
        }

        /// <summary>
        /// Both handlers ignore their arguments and re-read the switch's current state.
        /// </summary>
        private void OnConnectionSwitchValueUpdated(object sender, ParameterValueEventArgs<bool> e)
        {
            this.UpdateSubHostConnection();
        }

        private void OnConnectionSwitchEnabledChanged(object sender, EventArgs e)
        {
            this.UpdateSubHostConnection();
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                // The finally block makes base disposal run even if unsubscribing throws.
                if (disposing)
                {
                    this.UnsubscribeConnectionSwitch();
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
    }
}
