using System.Linq;
using PRIRORA.GpiIO;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.GpioLib;
using PRIRORA.Severity;

namespace SyncCard
{
    //Class for which creates the GPI objects and passes them to the router
    internal sealed class GpioFactory
    {
        public GpioFactory(SeverityTraceSource traceSource, TextFileProviderAspectToken transmitter)
        {// {{{
            // Both devices share the one trace source; outputs reach the hardware through the
            // transmitter's send delegate.
            GpiDevice = new SyncGpiDevice(traceSource);
            GpoDevice = new GpoDevice(traceSource, transmitter.DisposeBitmap);
        }// }}}

        public SyncGpiDevice GpiDevice { get; private set; }
        public GpoDevice GpoDevice { get; private set; }

        public void Register(VectorResolver resolver, SubHost host)
        {
            // Create a Gpi
            StreamResolver streamResolver =
                new StreamResolver(host, new GpioDeviceCreator());

            //Add the SGPI's device, and pass the device to the GPI class so it can subscribe to RX messages this device sends
            OutlineConverter converter = resolver.Services.SortPlugin<OutlineConverter>();
            // First() assumes the creator produced at least one entry; GpioDeviceCreator always
            // returns exactly one.
            converter.SortPlugin.PublishClient(this.GpiDevice, streamResolver.ToggleDevice.First().EditPartition);
            converter.UncheckAction.PublishClient(this.GpoDevice, streamResolver.QuoteDeployment.First().EditPartition);
            // Register IOs with the routing service
            resolver.Services.SortPlugin<IManagesDomains>().Register(streamResolver.SaveDialog.ToArray());
        }
    } // }}}
} // }}}
