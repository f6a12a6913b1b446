using System;
using System.Linq;
using PRIRORA.MidiIO;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.UtilsLib;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes.MidiLib;
using PRIRORA.RoutingEngine.IO;
using SyncCardAdapter;

namespace PRIRORA.SyncCardAdapterLib.Midi
{
    /// <summary>
    /// Class for objects which provide Midi IO for the sync card adapter.
    /// </summary>
    public sealed class MidiPort
        : IMidiPort, IDisposable
    {
        #region Object lifecycle

        /// <summary>
        /// Initializes a new instance of the class with the given arguments.
        /// </summary>
        /// <exception cref="System.ArgumentNullException">
        /// If the given <paramref name="syncCardAdapter"/> is <b>null</b>.
        /// </exception>
        public MidiPort(SyncCardAdapter syncCardAdapter)
        {
            // The registry gives the UID before the drivers exist; the port is registered only
            // once fully built.
            PriroraAssert.Assert(syncCardAdapter != null);

            m_uid = Singleton<MidiPortRegistry>.Instance.RequestNewPortUid();
            m_inputDriver = new InputDriver();
            m_outputDriver = new OutputDriver(syncCardAdapter);
            Singleton<MidiPortRegistry>.Instance.Register(this);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the unique id of the port.
        /// </summary>
        public int Uid { get { return m_uid; } }

        /// <summary>
        /// Gets the driver to use for the input to the port.
        /// </summary>
        public InputDriver InputDriver
        {
            get
            {
                PriroraAssert.Assert(m_inputDriver != null);

                return m_inputDriver;
            }
        }

        /// <summary>
        /// Gets the driver to use for the output from the port.
        /// </summary>
        public OutputDriver OutputDriver
        {
            get
            {
                PriroraAssert.Assert(m_outputDriver != null);

                return m_outputDriver;
            }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Registers the Midi IO objects with the given environment.
        /// </summary>
        /// <param name="environment">The environment to register the IO objects with.</param>
        /// <param name="midiSubHostDomain">The midi sub host domains.</param>
        /// <exception cref="System.ArgumentNullException">
        /// If the given <paramref name="environment"/> is <b>null</b>.
        /// If the given <paramref name="midiSubHostDomain"/> is <b>null</b>.
        /// </exception>
        public void  RegisterRoutableIO(PRIRORA.IODevice.IEnvironment environment, PRIRORA.SolraLor.Domains.SubHost midiSubHostDomain)
        {
            PriroraAssert.Assert(environment != null);
            PriroraAssert.Assert(midiSubHostDomain != null);

            // The builder is used only within this call; the domain collection made from it is
            // registered before disposal.
            using (var deviceIOBuilder = new MidiDeviceIOBuilder()) // For number of io per device = 1
            {
                var midiDeviceIO = new DeviceIOCollection(midiSubHostDomain, deviceIOBuilder); // get IO and Component

                var midiRegistry = environment.Services.Get<MidiIoRegistry>();
                // Each builder yields one input and one output, so First is the only entry and
                // throws if the builder ever yields none.
                midiRegistry.Sources.Register(m_inputDriver, midiDeviceIO.Inputs.First().NetIO);
                midiRegistry.Dests.Register(m_outputDriver, midiDeviceIO.Outputs.First().NetIO);

                // The net domains are registered after the MIDI endpoints so the routes point at
                // existing sources and destinations.
                environment.Services.Get<NetManager>().Domains.Register(midiDeviceIO.NetDomains.ToArray());
            }
        }

        /// <summary>
        /// Sets the NetStatus of all NetEntities owned by the MidiPort
        /// (ie the Ios and Components in the given environment with ownerId == Uid) to the given newStatus.
        /// </summary>
        /// <param name="environment">The environment containing the HostEntities to update.</param>
        /// <param name="midiSubHostDomain">Midi sub host domains.</param>
        /// <param name="netStatus">The NetStatus to set the NetEntities to.</param>
        public void SetNetStatus(PRIRORA.IODevice.IEnvironment environment, PRIRORA.SolraLor.Domains.SubHost midiSubHostDomain, PRIRORA.SolraLor.NetworkStatus netStatus)
        {
            PriroraAssert.Assert(environment != null);
            PriroraAssert.Assert(midiSubHostDomain != null);
            // Only a status NetworkStatus defines may be set.
            PriroraAssert.Assert(Enum.IsDefined(typeof(NetworkStatus), netStatus));

            using (var deviceIOBuilder = new MidiDeviceIOBuilder()) // For number of io per device = 1
            {
                // The collection is rebuilt from the same sub host domain, giving the same domains
                // that were registered.
                var midiDeviceIO = new DeviceIOCollection(midiSubHostDomain, deviceIOBuilder); // get IO and Component

                foreach (var node in midiDeviceIO.NetDomains)
                {
                    node.NetStatus = netStatus;
                }
            }
        }

        /// <summary>
        /// Write out the port's uid, type and the uids and types of its
        /// routable IOs.
        /// </summary>
        /// <param name="preamble">Header lines to display all messages with.</param>
        public void Show(string preamble)
        {
            Console.WriteLine(String.Format("{0}UID: {1}", preamble, Uid));

            Console.WriteLine(preamble + "Input Driver:");
            InputDriver.Show(preamble + "  ");

            Console.WriteLine(preamble + "Output Driver:");
            OutputDriver.Show(preamble + "  ");
        }

        #endregion

        /// <summary>
        /// Disposes of the output driver.
        /// </summary>
        public void Dispose()
        {
            // Only the output driver is disposed; the input driver is left as is.
            m_outputDriver.Dispose();
        }

        /// <summary>
        /// Midi input driver
        /// </summary>
        private readonly InputDriver m_inputDriver;

        /// <summary>
        /// Midi output driver
        /// </summary>
        private readonly OutputDriver m_outputDriver;

        /// <summary>
        /// This port's unique id
        /// </summary>
        private readonly int m_uid;
    }
}
