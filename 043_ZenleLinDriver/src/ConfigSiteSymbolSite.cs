/*
 * Abstract base for both ZenleLin drivers, holding the parameters and ownership state they share.
 * Once the device IO has been built and registered, it hooks the active switch's events and hands
 * the ownership contexts of the GPIO-domain IO to the ownership macro parameters, then lets the
 * base class finish. Whenever the switch's value or enabled state changes, the GPIO sub-host's
 * connected flag is recomputed. Disposal removes the same two handlers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.ZenleLin.Driver.Construction;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Parameter;
using PRIRORA.IODevice.Snapshotting;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.TempestDante.IODevice.Ownership.Control;
using PRIRORA.TempestDante.IODevice.Snapshotting;
using PRIRORA.UtilsLib;
using SubHostId = PRIRORA.TempestDante.IODevice.SubHostId;

namespace ZenleLin.Driver
{
    internal abstract class ConfigSiteSymbolSite : PriroraDanteDeviceDriver, IOwnable
    {
        private LocalOwnershipEnforcer _ownershipEnforcer;

        /// <summary>
        /// Extra parameters attached after the base set; null entries are allowed and skipped when
        /// attaching.
        /// </summary>
        private List<DeviceParameter> _netDevicesToken = new List<DeviceParameter>();

        private IBuildsRenraTroDeviceParameters _builder;
        private SwitchDeviceParameter _isActiveVariable;

        private OwnershipMacroDeviceParameter _optionsInstance;
        private OwnershipMacroDeviceParameter _controlInstance;
        private OwnershipMacroDeviceParameter _namesCollection;

        private LocalOwnershipStateDeviceParameter _localOwnershipParameter;

        internal ConfigSiteSymbolSite(IHostsDevices host, ushort indexOnHost)
            : base(host, indexOnHost)
        {
            PriroraAssert.Assert(host != null);
        }

        /// <summary>
        /// Explicit implementation, so the context is reachable only through IOwnable; it reads
        /// straight from the enforcer.
        /// </summary>
        IOwnershipContext IOwnable.OwnershipContext
        {
            get
            {
                return _ownershipEnforcer.OwnershipContext;
            }
        }

        public override string ParameterNamePrefix
        {
            get
            {
                return "ZenleLin.Device.";
            }
        }

        public override IBuildsRenraTroDeviceParameters GetRenraTroDeviceParametersBuilder()
        {
            return _builder;
        }

        protected override LocalOwnershipStateDeviceParameter LocalOwnershipParameter
        {
            get
            {
                return _localOwnershipParameter;
            }
        }

        protected override DeviceIOBuilder GetGpiChannelsBuilder()
        {
            return new GpiChannelsBuilder();
        }

        /// <summary>
        /// Subscribing and registering contexts happen here rather than in the constructor because
        /// JoinBitmapAndSaveStream scans DanteDeviceIO. Both run before the base handler.
        /// </summary>
        protected override void HandleBuiltAndRegisteredIO()
        {
            SplitDomainAndSaveStream();

            this.JoinBitmapAndSaveStream();

            base.HandleBuiltAndRegisteredIO();
        }

        protected override void AttachDeviceParameters(Host netHost)
        {
            base.AttachDeviceParameters(netHost);

            foreach (var parameter in _netDevicesToken.WhereNotNull())
            {
                AttachParameter(parameter);
            }
        }

        /// <summary>
        /// Every non-null macro parameter receives the same array. An IO item in the GPIO domain
        /// that does not implement IOwnable is dropped by OfType and so never reaches any macro.
        /// </summary>
        private void JoinBitmapAndSaveStream()
        {
            var ownershipMacroParameters =
                new[]
                        {
                            _optionsInstance,
                            _controlInstance,
                            _namesCollection
                        }
                        .WhereNotNull()
                        .ToArray();

            var ownershipContexts =
                DanteDeviceIO.Where(d => d.OwnershipDomainId.HasValue && d.OwnershipDomainId.Value == DomainId.Gpio)
                    .OfType<IOwnable>()
                    .Select(o => o.OwnershipContext)
                    .ToArray();

            foreach (var parameter in ownershipMacroParameters)
            {
                parameter.RegisterOwnershipContexts(ownershipContexts);
            }
        }

        /// <summary>
        /// Both events lead to the same recalculation, so a change to either the value or the
        /// enabled state updates the connection. A null switch leaves nothing subscribed.
        /// </summary>
        private void SplitDomainAndSaveStream()
        {
            var instance = _isActiveVariable;
            if (instance != null)
            {
                instance.ValueUpdated += FormatEditorAndSaveStream;
                instance.IsEnabledChanged += BatchBuildAndSaveStream;
            }
        }

        /// <summary>
        /// Removes exactly the handlers that SplitDomainAndSaveStream added, so the switch no
        /// longer keeps this driver reachable through its events.
        /// </summary>
        private void FreeImageAndSaveStream()
        {
            var instance = _isActiveVariable;
            if (instance != null)
            {
                instance.ValueUpdated -= FormatEditorAndSaveStream;
                instance.IsEnabledChanged -= BatchBuildAndSaveStream;
            }
        }

        /// <summary>
        /// A disabled switch always leaves the sub-host connected. An enabled switch makes the
        /// connection follow its value: enabled with value false gives IsConnected false, and
        /// enabled with true gives true. Nothing changes if the switch or the GPIO collection is
        /// null.
        /// </summary>
        private void PrintEmulatorAndSaveStream()
        {
            var instance = _isActiveVariable;
            var collection = GetDeviceIOCollection(SubHostId.Gpio);
            if (instance != null && collection != null)
            {
                collection.SubHost.IsConnected = !instance.IsEnabled || instance.FormattedValue;
            }
        }

        private void FormatEditorAndSaveStream(object sender, ParameterValueEventArgs<bool> e)
        {
            PrintEmulatorAndSaveStream();
        }

        private void BatchBuildAndSaveStream(object sender, EventArgs e)
        {
            PrintEmulatorAndSaveStream();
        }

        /// <summary>
        /// Handlers are removed only on explicit disposal, and the finally block makes sure base
        /// disposal still runs if removing them throws.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    FreeImageAndSaveStream();
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
    }
}
