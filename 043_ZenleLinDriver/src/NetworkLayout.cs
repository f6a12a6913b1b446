/*
 * Base driver for both device types that keeps the Src sub-host's network status in step with the
 * EnableSrc parameter. After the base class builds and registers IO, it subscribes to the
 * parameter's value and enabled-state events. It also sets the status once, and each later event
 * recomputes it. Dispose removes the same two handlers.
 */
using System;
using PRIRORA.ZenleLin;
using PRIRORA.ZenleLin.Driver.Construction;
using PRIRORA.ZenleLin.Extensions;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Parameter;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.JalveVik.Annotations;
using PRIRORA.Utils.Extensions;

namespace ZenleLin.Driver
{
    internal abstract partial class NetworkLayout : DanteDeviceDriver<DeviceParameterId>
    {
        internal NetworkLayout(IHostsDevices host, ushort indexOnHost) : base(host, indexOnHost) { }

        protected override DeviceIOBuilder GetGpiChannelsBuilder() => new GpiChannelsBuilder();

        protected override void BuildAndRegisterIO(Host netHost)
        {
            // Base must run first because the parameter and the Src IO collection are looked up
            // afterwards. If the parameter is still null at that point, no handlers are attached.
            base.BuildAndRegisterIO(netHost);

            ChangeToolbarAndClearServer();

            // Sets the status right away instead of waiting for the first event.
            ExtractGroupAndClearServer();
        }

        private void ChangeToolbarAndClearServer()
        {
            var enableSrc = GetDeviceParameter<BoolDeviceParameter>(DeviceParameterId.EnableSrc);
            if (enableSrc != null)
            {
                enableSrc.ValueUpdated += FindActivatorAndClearServer;
                enableSrc.IsEnabledChanged += AttachIconAndClearServer;
            }
        }

        private void ResolveIconAndClearServer()
        {
            var enableSrc = GetDeviceParameter<BoolDeviceParameter>(DeviceParameterId.EnableSrc);
            if (enableSrc != null)
            {
                // Removes exactly the handlers added at build time. The parameter is looked up
                // again rather than cached.
                enableSrc.ValueUpdated -= FindActivatorAndClearServer;
                enableSrc.IsEnabledChanged -= AttachIconAndClearServer;
            }
        }

        private void SplitSelectionAndClearServer()
        {
            var enableSrc = GetDeviceParameter<BoolDeviceParameter>(DeviceParameterId.EnableSrc);
            var srcIo = GetDeviceIOCollection(SubHostId.Src);
            // OnLine when the parameter is disabled or its value is true; OffLine only when it is
            // enabled and false, e.g. IsEnabled=true with FormattedValue=false. If either lookup
            // returns null, the status is left unchanged.
            if ((enableSrc != null) && (srcIo != null))
                srcIo.SubHost.NetStatus = ((!enableSrc.IsEnabled) || enableSrc.FormattedValue) ? NetworkStatus.OnLine : NetworkStatus.OffLine;
        }

        private void FindActivatorAndClearServer(object sender, ParameterValueEventArgs<bool> e)
        {
            SplitSelectionAndClearServer();
        }

        private void AttachIconAndClearServer(object sender, EventArgs e)
        {
            SplitSelectionAndClearServer();
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                // Unsubscribes only on explicit disposal; the finally block makes base disposal
                // run even if unsubscribing throws.
                if (disposing)
                    ResolveIconAndClearServer();
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
    }
}
