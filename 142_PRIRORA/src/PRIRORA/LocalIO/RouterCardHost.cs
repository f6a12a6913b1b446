/*
 * Wraps one internal MADI connector: it creates a DSP port range and an I/O memory context for
 * that connector, plus a Card041 router card with a fixed default configuration. The card is named
 * "Internal N", where N is one more than the router card index. The driver calls BuildAnalogueIO
 * and BuildRensaviaIO before BindIOCards. BindIOCards connects the DSP ports to the cards, sends
 * memory changes to the card through a RouterCardMemoryListener and subscribes to every I/O's
 * settings changes to raise DataChanged. Snapshots capture ADC, DAC and RENSAVIA pair settings and
 * are applied again through TryApplySettings.
 */
namespace PRIRORA.LocalIO
{
    using System;
    using System.Linq;

    using ConsoleIO;

    using AudioEngineLib;

    using BulkIO;

    using PRIRORA.IODevice;
    using PRIRORA.IODevice.Memory;

    using IOCard;

    using SolraLor;

    using NetworkTypes.IODevice;
    using RouterCard;

    using PRIRORA.TempestUtils;
    using UtilsLib;

    /// <summary>
    /// The RouterCardHost takes a MADI connector in the local host, and
    /// hosts a Card041 RouterCard that passes audio to and from the I/O cards.
    ///
    /// It also provides a connection to the DSP.
    /// </summary>
    public sealed class RouterCardHost : IHostsRouterCard, ISnapshotable<InternalIOSettings>
    {
        readonly int                     m_routerCardIndex;
        readonly IEnvironment            m_environment;
        readonly MadiConnector m_madiConnector;
        readonly Card041                 m_routerCard;
        readonly global::LocalIO.IoCardHardware m_ioCardHardware;
        readonly ConnectorDspIORange      m_dspPortSet;

        public RouterCardHost(int routerCardIndex, IEnvironment deviceEnvironment, MadiConnector madiConnector)
        {
            m_routerCardIndex = routerCardIndex;
            m_environment       = deviceEnvironment;
            m_madiConnector    = madiConnector;
            m_dspPortSet       = new ConnectorDspIORange(deviceEnvironment, madiConnector);
            // The memory context is keyed by the connector's Index, not by routerCardIndex.
            // ToString uses the same Index.
            m_ioCardHardware    = new global::LocalIO.IoCardHardware(madiConnector.Index);
            // Example: when the process runs on a console, or pretends to, the router card starts
            // inactive.
            bool isActive = !ProcessUtil.IsOnAConsole && !ProcessUtil.PretendOnAConsole;
            // Passing this as host lets the card reach the ReaderWriter and operating level
            // through IHostsRouterCard.
            m_routerCard = new Card041(this, DefaultConfiguration, routerCardIndex) {IsActive = isActive};
            // Runs after m_routerCard is assigned, because it writes RouterCard.Name.
            SetName();
        }

        public int CardNumber
        {
            // One-based: router card index 0 gives card number 1, and the name "Internal 1".
            get { return m_routerCardIndex + 1; }
        }

        public ConnectorDspIORange ConnectorDspIORange
        {
            get { return m_dspPortSet; }
        }

        public static AudioEngine DspDriver
        {
            get { return AudioEngine.Instance; }
        }

        /// <summary>
        /// A new configuration is built on each access: one 585 ADC card with 16 ADCs, 16 DACs, and
        /// 8 RENSAVIA inputs and 8 RENSAVIA outputs.
        /// </summary>
        static PRIRORA.RouterCard.Configuration DefaultConfiguration
        {
            get
            {
                return new PRIRORA.RouterCard.Configuration
                 (
                    new[]
                    {
                        new PRIRORA.IOCard.Configuration(Variant.V023)
                        {
                            NumAdcs      = 16,
                            NumRensaviaInputs = 8,
                            NumDacs      = 16,
                            NumRensaviaOutputs= 8
                        }
                    }
                 );
            }
        }

        public Card041 RouterCard
        {
            get { return m_routerCard; }
        }

        ReaderWriter IHostsRouterCard.ReaderWriter
        {
            get { return m_ioCardHardware.MemoryReaderWriter; }
        }

        IProvidesOperatingLevel IHostsRouterCard.OperatingLevel
        {
            // Looked up from the environment's services on each access, not cached.
            get { return m_environment.Services.Get<IProvidesOperatingLevel>(); }
        }

        public PRIRORA.Severity.SeverityTraceSource Trace
        {
            get { return InternalIODriver.Trace; }
        }

        internal void BuildAnalogueIO(IoEnumerators         ioEnumerators)
        {
            // Both build methods only pass on the shared enumerators, so numbering continues from
            // the previous host's I/O.
            RouterCard.BuildAnalogueIO(ioEnumerators.Inputs, ioEnumerators.Outputs);
        }

        internal void BuildRensaviaIO(IoEnumerators          ioEnumerators)
        {
            RouterCard.BuildRensaviaIO(ioEnumerators.Inputs, ioEnumerators.Outputs);
        }
        internal void BindIOCards()
        {
            m_dspPortSet.BindToIOCards(RouterCard);
            // Memory-change notifications from this connector's controller are delivered to this
            // host's router card.
            m_ioCardHardware.MemoryController.SetListener(new RouterCardMemoryListener(RouterCard));
            foreach(var deviceIO in RouterCard.AllIO())
            {
                deviceIO.SettingsChanged += OnSettingsChanged;
            }
        }

        void SetName()
        {
            RouterCard.Name = "Internal " + CardNumber;
        }

        void OnSettingsChanged(object sender, SettingsEventArgs e)
        {
            // Any settings change on any I/O sets the flag, and it stays true until
            // ResetDataChanged clears it.
            DataChanged = true;
        }

        public override string ToString()
        {
            return string.Format("Internal RouterCardHost[{0}]", m_madiConnector.Index);
        }

        bool m_dataChanged;

        public bool DataChanged
        {
            get { return m_dataChanged; }
            private set { m_dataChanged = value; }
        }

        public void ResetDataChanged()
        {
            DataChanged = false;
        }

        public InternalIOSettings CurrentSnapshot
        {
            // Each read builds new arrays from the card's current settings.
            get
            {
                return new InternalIOSettings
                       {
                           Adcs       = RouterCard.AdcSettings().ToArray(),
                           Dacs       = RouterCard.DacSettings().ToArray(),
                           RensaviaInputs  = RouterCard.RensaviaInputPairSettings().ToArray(),
                           RensaviaOutputs = RouterCard.RensaviaOutputPairSettings().ToArray()
                       };
            }
        }

        public bool LoadSnapshot(InternalIOSettings snapshot)
        {
            // The boolean from TryApplySettings is returned unchanged, and
            // InternalIODriver.LoadSnapshot combines these results into one flag.
            return RouterCard.TryApplySettings(0, snapshot);
        }

        public void ClearSnapshotableData()
        {
            // Do nothing
        }
    }
}
