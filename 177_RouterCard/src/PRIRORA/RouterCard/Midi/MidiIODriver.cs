using System;
using System.Linq;
using RouterCard;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Parameter;
using PRIRORA.SolraLor.Domains;
using PRIRORA.MidiIO;
using PRIRORA.RoutingEngine.IO;
using PRIRORAMidi = PRIRORA.NetworkTypes.MidiLib.MidiMessage;
using PRIRORA.Severity;
using PRIRORA.TalbeVik.IO;
using PRIRORA.UtilsLib;

namespace PRIRORA.RouterCard.Midi
{
    /// <summary>
    /// Owns the card's MIDI I/O collection and forwards controller data to the routing input that
    /// matches its daisy-chain index; dispose it to unhook the controller event.
    /// </summary>
    public sealed class MidiIODriver : IDisposable
    {

        // By default device index = 0, allows other devices to multiplex Midi I/O
        private MidiController m_MidiDevice;
        /// <summary>
        /// Fixed at construction and used both to filter received data and to address sent data, so
        /// both directions agree on the device in the chain.
        /// </summary>
        private readonly int m_DaisyChainIndex;

        private readonly DeviceIOCollection m_DeviceIOCollection;
        private readonly RouterCardMidiInput m_Sources;
        private readonly RouterCardMidiOutput m_Dests;


        /// <summary>
        /// Definition of a Midi I/O.
        /// </summary>
        /// <param name="controller">Midi controller.</param>
        /// <param name="subHost">Device container.</param>
        /// <param name="environment">Device initialization environment obtained via Init method.</param>
        /// <param name="trace">Trace source to output messages too</param>
        /// <param name="daisyChainIndex">Current device index in daisy chain, will be added to messages sent & received.</param>
        public MidiIODriver(MidiController controller, SubHost subHost, IEnvironment environment, SeverityTraceSource trace, int daisyChainIndex = 0)
        {

            PriroraAssert.Assert(controller != null, "controller != null");
            PriroraAssert.Assert(subHost != null, "subHost != null");
            PriroraAssert.Assert(environment != null, "environment != null");
            PriroraAssert.Assert(trace != null, "trace != null");

            Controller = controller;

            // Built from the MIDI builder, so the collection describes one MIDI input and one MIDI
            // output per card.
            m_DeviceIOCollection = new DeviceIOCollection(
                subHost,
                new MidiDeviceIOBuilder(environment));

            m_DaisyChainIndex = daisyChainIndex;

            // Only the first input and first output are wrapped; with none, the matching field
            // stays null.
            var input = m_DeviceIOCollection.Inputs.FirstOrDefault();
            if (input != null)
            {
                m_Sources = new RouterCardMidiInput(input, trace);
            }

            var output = m_DeviceIOCollection.Outputs.FirstOrDefault();
            if (output != null)
            {
                // The output gets the same daisy-chain index so sent messages reach this device
                // and not another on the chain.
                m_Dests = new RouterCardMidiOutput(output, controller, trace) { DaisyChainIndex = daisyChainIndex };
            }

            // Subscribed last, once m_Sources can exist, so received data never arrives before the
            // input wrapper is built.
            Controller.ReceivedData += ControllerReceivedData;
        }


        public DeviceIOCollection DeviceIOCollection { get { return m_DeviceIOCollection; } }

        private MidiController Controller
        {
            get { return m_MidiDevice; }
            set { m_MidiDevice = value; }
        }

        /// <summary>
        /// Register Routable I/O for this device.
        /// </summary>
        /// <param name="environment"></param>
        public void RegisterRoutableIO(IEnvironment environment)
        {
            PriroraAssert.Assert(environment != null, "environment != null");
            var registry = environment.Services.Get<MidiIoRegistry>();

            // If the collection had no input or no output, that side is still null here and is
            // not registered.
            if (m_Sources != null)
            {
                registry.Sources.Register(m_Sources, (Domain)m_Sources.NavigateFunction.NetIO);
            }
            if (m_Dests != null)
            {
                registry.Dests.Register(m_Dests, (Domain)m_Dests.NavigateFunction.NetIO);
            }
        }

        /// <summary>
        /// Passes received Midi data to the sources when it belongs to this daisy chain index.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void ControllerReceivedData(object sender, MidiDataEventArgs args)
        {
            // Data for other devices in the chain is ignored, letting several drivers share one
            // controller.
            if (args.DaisyChainIndex == m_DaisyChainIndex)
            {
                m_Sources.ProcessMidiData(args.Data, args.Length);
            }
        }

        #region IDisposable interface

        /// <summary>
        /// The finalizer does nothing, since event unhooking touches managed objects only.
        /// </summary>
        ~MidiIODriver()
        {
            Dispose(false);
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        private void Dispose(bool isDisposing)
        {
            if (isDisposing)
            {
                // Dispose managed resources
                var controller = Controller;
                if (controller != null)
                {
                    // Unsubscribing stops the controller from keeping this driver alive and
                    // calling it after disposal.
                    controller.ReceivedData -= ControllerReceivedData;
                }
                Controller = null;
            }
        }

        #endregion
    }
}
