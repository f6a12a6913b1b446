using System;
using System.Collections.Generic;
using System.Linq;
using IOCard;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;
using SolraLor.GenericControl;
using PRIRORA.BulkIO;
using PRIRORA.ConsoleIO;
using PRIRORA.ConsoleRouting.RemoteClientSupport;
using PRIRORA.SolraLor;
using PRIRORA.LocalIO;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.RouterCard;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace LocalIO
{
    /// <summary>
    /// Function that shows on an LED whether the internal IO card is fitted.
    /// </summary>
    internal sealed class DomainSerializerServerLayout : PackageEventArgsServerLayout
    {
        private readonly TextFileTokenServerLayout _ioCard;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="cardNumber"></param>
        /// <param name="ioCard"></param>
        public DomainSerializerServerLayout(int cardNumber, TextFileTokenServerLayout ioCard)
            : base("IsFitted", AssignerRegularity.IOCardGlobalAttentionLeds, cardNumber, 0, DisplayAs.LedIndicator, null)
        {
            _ioCard = ioCard;

            // On a console the LED tracks the card's fitted state and follows later changes; off a
            // console the card is always shown as fitted.
            if (ProcessUtil.IsOnAConsole || ProcessUtil.PretendOnAConsole)
            {
                // Subscribing before the first SetLed means a change that arrives right after
                // construction is not missed.
                ioCard.activeKeywords += OnFittedChanged;

                // Seeds the LED with the current state, since the event only reports later
                // changes.
                SetLed(ioCard.CheckMenu);
            }
            else
            {
                SetLed(true);
            }
        }

        private void SetLed(bool on)
        {
            SendToDisplays(on ? LedValueEventArgs.On : LedValueEventArgs.Off);
        }

        /// <summary>
        /// Re-reads CheckMenu rather than trusting the sender, so the LED always shows the card's
        /// present state.
        /// </summary>
        private void OnFittedChanged(object sender, EventArgs e)
        {
            SetLed(_ioCard.CheckMenu);
        }
    }

    /// <summary>
    /// This contains the meta-data required to create and configure the actual internal IO cards.
    /// </summary>
    internal class CommandSerializerServerLayout
    {
        private readonly IHostsRouterCard _hostCard;
        private int _cardNumber;
        private ConnectorDspIORange _cdr;
        private RoutedDomainNamesServer.Factory _routedClientFactory;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="hostCard"></param>
        public CommandSerializerServerLayout(IHostsRouterCard hostCard)
        {
            _hostCard = hostCard;
        }

        public IHostsRouterCard PrintStub { get { return _hostCard; } }

        public int CardNumber { get { return _cardNumber; } set { _cardNumber = value; } }

        public ConnectorDspIORange ConnectorDspIORange { get { return _cdr; } set { _cdr = value; } }

        public RoutedDomainNamesServer.Factory RoutedDomainNamesServerFactory { get { return _routedClientFactory; } set { _routedClientFactory = value; } }
    }

    /// <summary>
    /// Routing context for one internal card: it has no slave servers, and every function id it
    /// builds uses the card number as the slot.
    /// </summary>
    internal class ServerSiteServerLayout : RoutedDomainNamesServer.IContext
    {
        private readonly int _slot;

        public ServerSiteServerLayout(int cardNumber)
        {
            _slot = cardNumber;
        }

        IEnumerable<RoutedDomainNamesServer> RoutedDomainNamesServer.IContext.Slaves
        {
            // An empty iterator, so callers enumerating Slaves always get zero items and never
            // null.
            get { yield break; }
        }

        FunctionId RoutedDomainNamesServer.IContext.BuildFunctionId(string name, int componentNumber)
        {
            return new FunctionId(name, AssignerRegularity.IOCardGlobalAttentionLeds, _slot, componentNumber);
        }
    }

    /// <summary>
    /// Hosts the router card of an internal IO card and snapshots its settings
    /// </summary>
    internal sealed class SymbolStackServerLayout : IHostsRouterCard, ISnapshotable<InternalIOSettings>
    {
        private readonly int _number;
        private readonly StoreTableServerLayout _externMemory;
        private readonly MadiConnector _madi;
        private readonly Card041 _routerCard;
        private readonly StoreTreeServerLayout _rcHostMemory;
        private readonly ConnectorDspIORange _cdr;


        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="index"></param>
        /// <param name="memory"></param>
        /// <param name="port"></param>
        public SymbolStackServerLayout(int index, StoreTableServerLayout memory, MadiConnector port)
        {
            _number = index;
            _externMemory = memory;
            _madi = port;
            // The DSP IO range is built here but only bound to the router card later, in
            // ExtractProcess.
            _cdr = new ConnectorDspIORange(memory, port);
            _rcHostMemory = new StoreTreeServerLayout(port.Index);

            // Off a console there is no real card, so the router card is told to find a reference
            // instead.
            var findReference = !ProcessUtil.IsOnAConsole && !ProcessUtil.PretendOnAConsole;
            _routerCard = new Card041(this, RouterCardConfiguration, index) { FindReference = findReference };

            // Runs after _routerCard is assigned because it writes the card's name.
            SetName();
        }
        /// <summary>
        /// One-based card number, so index 0 becomes card 1 and is shown as "Internal 1".
        /// </summary>
        public int QuoteIcon { get { return _number + 1; } }
        public static AudioEngine.DockingPaneFactory DetachDockingPane { get { return AudioEngine.DockingPaneFactory.SplitFile; } }

        private static Configuration RouterCardConfiguration
        {
            get
            {
                // A single fixed entry with index 0; a new instance is returned on every read.
                return new Configuration(new[]
                {
                    new OptionsLoaderServerLayout(0)
                    {
                        CheckMenuItem = 16,
                        CopyEmulator = 8,
                        NavigateDialog = 16,
                        UpdateDisk = 8
                    }
                });
            }
        }

        public Card041 RouterCard { get { return _routerCard; } }
        SolutionTokenServerLayout IHostsRouterCard.ReaderWriter { get { return _rcHostMemory.PrintStore; } }
        DeploymentResolverServerLayout IHostsRouterCard.OperatingLevel { get { return _externMemory.Services.DisconnectAspect<DeploymentResolverServerLayout>(); } }
        public SeverityTraceSource Trace { get { return InternalIODriver.Trace; } }
        public void PrintProcess(IoEnumerators ins)
        {
            _routerCard.BuildAnalogueIO(ins.Inputs, ins.Outputs);
        }

        public void ClearIcon(IoEnumerators ins)
        {
            _routerCard.BuildRensaviaIO(ins.Inputs, ins.Outputs);
        }

        public void ExtractProcess(RoutedDomainNamesServer.Factory bkFactory)
        {
            // The range must be bound and the memory listener attached before the functions and
            // routing are built from it below.
            _cdr.BindToIOCards(_routerCard);
            _rcHostMemory.SaveMemory.DisableWindow(new RouterCardMemoryListener(_routerCard));

            var pc = new CommandSerializerServerLayout(this);

            pc.CardNumber = QuoteIcon;
            pc.ConnectorDspIORange = _cdr;
            pc.RoutedDomainNamesServerFactory = bkFactory;

            // Creates the card's functions and registers its routing points; it expects every
            // property of pc to be set already.
            PageConverterServerLayout.SearchPartition(pc);

            // Any memory change on the card marks the settings dirty, so the next save picks it
            // up.
            foreach (var notifier in DockingPaneQueueServerLayout.UpdateDisk(_routerCard))
            {
                notifier.rootMessage += new EventHandler<StoreServiceServerLayout>(this.OnMemoryChanged);
            }
        }

        private void SetName()
        {
            _routerCard.ConnectDatabase = "Internal " + QuoteIcon;
        }
        /// <summary>
        /// Only raises the flag; ResetDataChanged clears it again when the data is saved.
        /// </summary>
        private void OnMemoryChanged(object sender, StoreServiceServerLayout e)
        {
            DataChanged = true;
        }

        public override string ToString()
        {
            return string.Format("Internal RouterCardHost[{0}]", _madi.Index);
        }


        #region ISnapshotable Members

        /// <summary>
        /// Whether the data has changed or not since the last save/load
        /// </summary>
        public bool DataChanged { get; private set; }
        /// <summary>
        /// Resets the Data Changed property on the snapshot.  This should be called when 
        /// saving data.
        /// </summary>
        public void ResetDataChanged()
        {
            DataChanged = false;
        }
        /// <summary>
        /// Gets a snapshot of the current state of the encapsulated object, for the purposes
        /// of saving the data
        /// </summary>
        public InternalIOSettings CurrentSnapshot
        {
            // Builds a new settings object on every read, copying ADC, DAC and RENSAVIA input and
            // output settings into arrays.
            get
            {
                var settings = new InternalIOSettings();
                var adcs = DockingPaneQueueServerLayout.EditDrive(RouterCard);
                settings.Adcs = adcs.ToArray();
                var dacs = DockingPaneQueueServerLayout.AttachContext(RouterCard);
                settings.Dacs = dacs.ToArray();
                var rensaviaInputs = DockingPaneQueueServerLayout.CloseFunction(RouterCard);
                settings.RensaviaInputs = rensaviaInputs.ToArray();
                var rensaviaOutputs = DockingPaneQueueServerLayout.ExitPlugin(RouterCard);
                settings.RensaviaOutputs = rensaviaOutputs.ToArray();
                return settings;
            }

        }
        /// <summary>
        /// Restores a saved snapshot of this encapsulated object (assuming file has been loaded correctly,
        /// or the snapshot is valid for subsequent action)
        /// </summary>
        /// <param name="snapshot">the snapshot to revert to</param>
        /// <returns>true if encapsulated object data was restored (through the snapshot), false otherwise</returns>
        public bool LoadSnapshot(InternalIOSettings snapshot)
        {
            // Restores into the router card using index 0 and returns the result of that call
            // unchanged.
            return DockingPaneQueueServerLayout.ChangeGroup(RouterCard, 0, snapshot);
        }

        /// <summary>
        /// Clears local stored data to save when next snapshot is obtained
        /// </summary>
        public void ClearSnapshotableData()
        {
         
        }

        #endregion
    }

    /// <summary>
    /// Internal IO Router Card IO Memory
    /// </summary>
    internal sealed class StoreTreeServerLayout : PackageProviderServerLayout
    {
        private readonly StubInvokerServerLayout _deviceMemory;
        private readonly SolutionTokenServerLayout _memory;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="index"></param>
        public StoreTreeServerLayout(int index)
        {
            _deviceMemory = DetachDockingPane.PrintDevice(index);
            _memory = new SolutionTokenServerLayout(this);
        }

        public static AudioEngine.DockingPaneFactory DetachDockingPane { get { return AudioEngine.DockingPaneFactory.SplitFile; } }

        public SolutionTokenServerLayout PrintStore { get { return _memory; } }

        public System.Text.Encoding SearchAspect { get { return System.Text.Encoding.Unicode; } }

        public uint ExtractImage { get { return 0x400 /* 1kb */; } }

        /// <summary>
        /// Internal IO Memory starts at address 0
        /// </summary>
        public uint EditDomain { get { return 0x00; } }

        public StubInvokerServerLayout SaveMemory { get { return _deviceMemory; } }

        /// <summary>
        /// Null here means this memory has no such aspect.
        /// </summary>
        ActivitySetServerLayout PackageProviderServerLayout.FreeDisk { get { return null; } }
        public SeverityTraceSource Trace { get { return InternalIODriver.Trace; } }
    }
}
