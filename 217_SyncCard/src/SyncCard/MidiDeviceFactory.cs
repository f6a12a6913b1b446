using System.Linq;
using PRIRORA.IODevice;
using MidiIO;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MidiLib;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace SyncCard
{
    //Class for which creates the MidiDevice object and passes it to the router
    internal sealed class MidiDeviceFactory : AddinService
    {// {{{
        private readonly MidiInputDevice inputDevice;
        private readonly MidiOutputDevice outputDevice;
        private readonly int controllerCount;

        public MidiDeviceFactory(SeverityTraceSource traceSource, TextFileProviderAspectToken transmitter)
        {// {{{
            // Get the overall count of MIDI controllers that the application framework needs to know about.
            this.controllerCount = Singleton<ReferenceFactory>.Instance.HideDisk();

            this.inputDevice = new MidiInputDevice(traceSource);
            this.outputDevice = new MidiOutputDevice(transmitter.DisposeBitmap, traceSource);

            // Add the MIDI controller into the container for devices managed by the container.
            Singleton<ReferenceFactory>.Instance.QuoteReference(this);
        }// }}}

        public int ControllerCount
        {
            get { return controllerCount; }
        }

        public MidiInputDevice InputDevice
        {
            get { return inputDevice; }
        }

        public MidiOutputDevice OutputDevice
        {
            get { return outputDevice; }
        }
        //Create a MIDI device
        public void Register(VectorResolver resolver, SubHost host)
        {
            // A new resolver on each call; calling Register twice registers a second MIDI I/O.
            StreamResolver streamResolver =
                new StreamResolver(host, new MidiDeviceSettings());

            ContextInvoker invoker = resolver.Services.SortPlugin<ContextInvoker>();
            // Input and output are published on the first entry of each list; MidiDeviceSettings
            // always yields exactly one.
            invoker.SortPlugin.PublishClient(this.inputDevice, streamResolver.ToggleDevice.First().EditPartition);
            invoker.UncheckAction.PublishClient(this.outputDevice, streamResolver.QuoteDeployment.First().EditPartition);
            // Register Media with the routing service
            resolver.Services.SortPlugin<IManagesDomains>().Register(streamResolver.SaveDialog.ToArray());
        }
    } // }}}
} // }}}
