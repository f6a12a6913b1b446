/*
 * Abstract base for stage box drivers that sit in a daisy chain on a host, each wrapping one
 * router card built from the configuration a subclass passes in. The card owns the device's
 * 1024-address memory block: memory change notifications are range-checked here and forwarded to
 * it. The card's events keep the driver's signal flows, online state and firmware notifications in
 * step. Besides the inherited audio bulk I/O, the driver adds GPIO and MIDI sub hosts built by the
 * card, and it gathers firmware version data for the router card and each fitted I/O card.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Diagnostics;
using PRIRORA.BulkIO;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;
using PRIRORA.NetworkTypes;
using PRIRORA.SolraLor;
using PRIRORA.IOCard;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.RouterCard;
using PRIRORA.Madi;
using PRIRORA.UtilsLib;
using PRIRORA.TalbeVik.IO;

namespace PRIRORA.LiveStageBox
{
    internal abstract class StageBoxDeviceDriver : BulkIODeviceDriver, IControllableDevice, IMemoryContext, IHandlesAsyncMemoryChanges, IHostsRouterCard, IDaisyChainable
    {
        /// <summary>
        /// Numbers for the sub hosts. Gpio and Midi take 2 and 3, which match the hard-coded sub
        /// host indexes used when building GPIO and MIDI I/O.
        /// </summary>
        public enum SubHostKind
        {
            Audio = 1,
            Gpio,
            Midi
        }

        private static readonly Dictionary<SubHostKind, string> subHostNames = new Dictionary<SubHostKind, string>()
            {
                {SubHostKind.Audio, "Audio"},
                {SubHostKind.Gpio, "GPIO"},
                {SubHostKind.Midi, "MIDI"},
            };

        private readonly Card041 routerCard;
        private bool isDaisyChained;
        private ReaderWriter readerWriter;
        private ushort indexInChain;

        /// <summary>
        /// Order matters here. IndexInChain and ReaderWriter are set before the router card is
        /// built with this driver as its context, and the card's handlers are attached before its
        /// signal flows are copied, so later card changes keep SignalFlows in step.
        /// </summary>
        protected StageBoxDeviceDriver(IHostsDevices host, ushort indexInChain, Configuration configuration)
            : base(host)
        {
            IndexInChain = indexInChain;
            ReaderWriter = new ReaderWriter(this);
            routerCard = new Card041(this, configuration, 0);

            Card.SignalFlowsChanged += HandleCardSignalFlowsChanged;
            Card.IsActiveChanged += HandleCardIsActiveChanged;
            Card.FirmwareVersionsChanged += HandleCardFirmwareVersionsChanged;

            // creates signal flows for I/O inserted directly into the rack
            SignalFlows = Card.SignalFlows;
        }

        /// <summary>
        /// The chain position doubles as the index on the host.
        /// </summary>
        public override ushort IndexOnHost
        {
            get { return IndexInChain; }
        }

        public Card041 Card
        {
            get { return routerCard; }
        }

        public Card041 RouterCard
        {
            get { return Card; }
        }

        public ReaderWriter ReaderWriter
        {
            get { return readerWriter; }
            private set { readerWriter = value; }
        }

        /// <summary>
        /// The device's memory block spans BlockOffset to BlockOffset + BlockSize - 1, here 0 to
        /// 1023. OperatesInMemoryLocation, HandleMemoryChanged and RefreshIsOnline all use this
        /// range.
        /// </summary>
        public uint BlockSize
        {
            get { return 1024; }
        }

        public uint BlockOffset
        {
            get { return 0; }
        }

        public Encoding TextEncoding
        {
            get { return Encoding.Unicode; }
        }

        /// <summary>
        /// Null while the driver has no host; otherwise it is taken from the host's MadiConnector
        /// service.
        /// </summary>
        public MemoryController MemoryController
        {
            get
            {
                var host = Host;
                return host == null ? null : host.Services.Get<MadiConnector>().MemoryController;
            }
        }

        IDaisyChainable IMemoryContext.DaisyChainElement
        {
            get { return this; }
        }

        public IProvidesOperatingLevel OperatingLevel
        {
            get
            {
                var environment = Environment;
                return environment == null ? null : environment.Services.Get<IProvidesOperatingLevel>();
            }
        }

        public override CommunicationsProtocol CommunicationsProtocol
        {
            get { return MadiCommunicationsProtocol.Instance; }
        }

        protected override string BulkIOName
        {
            get { return subHostNames[SubHostKind.Audio]; }
        }

        #region IDaisyChainable Members

        bool IDaisyChainable.IsDaisyChained
        {
            get { return isDaisyChained; }
            // Setting the same value returns early. A real change re-assigns Name from DefaultName
            // unless a custom name has been set.
            set
            {
                if (isDaisyChained == value)
                {
                    return;
                }

                isDaisyChained = value;
                if (!HasCustomName)
                {
                    Name = DefaultName;
                }
            }
        }

        public ushort IndexInChain
        {
            get { return indexInChain; }
            private set { indexInChain = value; }
        }

        #endregion

        /// <summary>
        /// The router card is disposed only on explicit disposal. The finally block makes sure base
        /// cleanup runs even if Card.Dispose throws.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    Card.Dispose();
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// This is a half-open range check: with offset 0 and size 1024, address 1023 is handled
        /// here and 1024 is not.
        /// </summary>
        bool IControllableDevice.OperatesInMemoryLocation(uint address)
        {
            return address >= BlockOffset &&
                   address < BlockOffset + BlockSize;
        }

        /// <summary>
        /// Binds the card's name in memory to the current net host. The fallback name source is set
        /// only when a host exists, but a null host still clears NameableObject.
        /// </summary>
        protected override void HandleEnvironmentChanged()
        {
            base.HandleEnvironmentChanged();
            Trace.TraceEvent(TraceEventType.Start, 0, "HandleEnvironmentChanged \"{0}\"", this);
            try
            {
                Trace.TraceEvent(TraceEventType.Information, 0, "HandleEnvironmentChanged \"{0}\" updating I/O Net Host", this);
                var host = NetHost;
                var nameInMemory = Card.NameInMemory;
                if (nameInMemory != null)
                {
                    nameInMemory.NameableObject = host;
                    if (host != null)
                    {
                        nameInMemory.Fallback = GetFallbackName;
                    }
                }
            }
            finally
            {
                Trace.TraceEvent(TraceEventType.Stop, 0, "HandleEnvironmentChanged \"{0}\"", this);
            }
        }

        /// <summary>
        /// Stores the new sub host in BulkIOSubHost as well as returning it.
        /// </summary>
        protected SubHost BuildBulkIOSubHost(Host netHost)
        {
            return BulkIOSubHost = new SubHost(netHost, BulkIOHostIndex, BulkIOName);
        }

        /// <summary>
        /// Base bulk I/O is built first, then GPIO and MIDI, each on its own sub host of the same
        /// net host.
        /// </summary>
        protected override void BuildAndRegisterIO(Host netHost)
        {
            base.BuildAndRegisterIO(netHost);
            BuildAndRegisterGpiIO(netHost);
            BuildAndRegisterMidiIO(netHost);
        }

        private void BuildAndRegisterGpiIO(Host netHost)
        {
            var gpiHost = new SubHost(netHost, 2, subHostNames[SubHostKind.Gpio]);
            var gpiIO = Card.BuildGpiIO(gpiHost, Environment);
            AttachIO(gpiIO.DeviceIOCollection, true);
            gpiIO.RegisterRoutableIO(Environment);
        }

        private void BuildAndRegisterMidiIO(Host netHost)
        {
            var midiHost = new SubHost(netHost, 3, subHostNames[SubHostKind.Midi]);
            // This requires both Environment and Host to be set. The MIDI controller is looked up
            // by the host's Id, and IndexOnHost is passed along so the card builds for this chain
            // position.
            MidiController midiController = Environment.Services.Get<IHasMidiControllers>().GetMidiController(Host.Id);
            var midiIO = Card.BuildMidiIO(midiHost, Environment, midiController, IndexOnHost);
            AttachIO(midiIO.DeviceIOCollection, true);
            midiIO.RegisterRoutableIO(Environment);
        }

        // this should only be used by the MemoryController.
        public bool HandleMemoryChanged(MemoryWindow memoryWindow)
        {
            // The subtraction is unsigned, so an address below BlockOffset wraps to a huge value
            // and also fails the range check. For example, StartAddress 1024 gives offset 1024,
            // which throws.
            uint offset = memoryWindow.StartAddress - BlockOffset;
            if (offset >= BlockSize)
            {
                throw new ArgumentException("Memory window is not within range of this stage box", "memoryWindow");
            }

            // Read before the card handles the window, so that an inactive-to-active transition
            // caused by this change can be detected and marked as auto-detection.
            var wasCardActive = Card.IsActive;
            // A false result from the card is passed on and skips the auto-detection flag.
            if (!Card.HandleMemoryChanged(memoryWindow, offset))
            {
                return false;
            }

            if (!wasCardActive && Card.IsActive)
            {
                WasAutoDetected = true;
            }

            return true;
        }

        public override bool ApplySettings(int settingsIndex, object settings)
        {
            //also pass this chaturgy to the rack device so it updates all it's i/o cards...
            if (Card.TryApplyIOSettings(settingsIndex, settings))
            {
                return true;
            }
            
            //and pass to the rack device so it can handle router configuration
            Card.TryApplySettings(settingsIndex, settings);            

            //applying to the stage box happens in the base class...
            if (!base.ApplySettings(settingsIndex, settings))
            {
                return false;
            }

            // because this class implements ApplySettings, it's the one that gets to handle the settings
            return true;
        }

        /// <summary>
        /// Without a host or environment, the output is null and false is returned. Otherwise the
        /// router card entry comes first, then one entry per occupied I/O card slot. Labels use a
        /// 1-based connector number, so host Id 0 shows as MADI 1.
        /// </summary>
        public override bool GetFirmwareVersions(out VersionData[] versionDatas)
        {
            IHostsDevices device = Host;
            if (device == null)
            {
                versionDatas = null;
                return false;
            }

            IEnvironment environment = Environment;
            if (environment == null)
            {
                versionDatas = null;
                return false;
            }

            IBuildsFirmwareVersionData versions = environment.Services.Get<IBuildsFirmwareVersionData>();
            int madiConnectorIndex = device.Id;
            var allVersions = new List<VersionData>
                {
                    versions.Get041VersionData(
                        new VersionedComponentInfo(
                            string.Format("(MADI {0}) {1}", madiConnectorIndex + 1, Classification.Name),
                            Card.FirmwareVersion,
                            madiConnectorIndex,
                            IndexOnHost,
                            false))
                };

            // GetIOCardVersionData is lazy and AddRange enumerates it here, so an unsupported card
            // variant throws out of this method.
            allVersions.AddRange(GetIOCardVersionData(versions, string.Format("(MADI {0}) {1}", madiConnectorIndex + 1, Classification.Name)));
            versionDatas = allVersions.ToArray();

            Trace.TraceEvent(TraceEventType.Information, 0, "Read firmware versions {0}", versionDatas.Select(versionData => string.Format("{0}: {1}", versionData.Name, versionData.CurrentVersion)).AsString(false, false, " "));

            return true;
        }

        /// <summary>
        /// Iterator that skips empty slots but keeps i as the slot number, so a card in slot 2 is
        /// reported with index 2 even when slot 1 is empty. Single-variant cards use the 023
        /// version data and double-variant cards use the 053 version data.
        /// </summary>
        private IEnumerable<VersionData> GetIOCardVersionData(IBuildsFirmwareVersionData versions, string componentName)
        {
            IHostsDevices device = Host;
            if (device == null)
            {
                yield break;
            }

            int madiConnectorIndex = device.Id;

            var ios = Card.HostedIOCards;
            for (int i = 0; i < ios.Length; i++)
            {
                var ioCard = ios[i];
                VersionData versionData;
                if (ioCard == null)
                {
                    continue;
                }

                var component = new VersionedComponentInfo(
                    componentName,
                    ioCard.FirmwareVersion,
                    madiConnectorIndex,
                    IndexOnHost,
                    false);
                switch (ioCard.IOCardConfiguration.Variant)
                {
                    case Variant.Single:
                        versionData = versions.Get023VersionData(component, i);
                        break;
                    case Variant.Double:
                        versionData = versions.Get053VersionData(component, i);
                        break;
                    default:
                        throw new NotSupportedException("I/O card variant " + ioCard.IOCardConfiguration.Variant);
                }
                yield return versionData;
            }
        }

        #region Auto-wired handlers

        /// <summary>
        /// Online requires, in this order, an online host, an active router card, and a router card
        /// configuration still confirmed in the stamped words of the whole 1024-address block. The
        /// first failing check sets the device offline and returns. The method is sealed, so
        /// derived drivers cannot change these rules.
        /// </summary>
        protected sealed override void RefreshIsOnline()
        {
            if (!HostIsOnline)
            {
                IsOnline = false;
                Trace.TraceEvent(TraceEventType.Information, 0, "{0} RefreshIsOnline: offline because host is offline", this);
                return;
            }
            if (!Card.IsActive)
            {
                IsOnline = false;
                Trace.TraceEvent(TraceEventType.Information, 0, "{0} RefreshIsOnline: offline because router card is offline", this);
                return;
            }
            // Re-reads the full block so the check reflects current memory rather than the state
            // at detection time.
            var stampedWords = ReaderWriter.GetStampedWords(BlockOffset, BlockSize);
            if (!Card.ConfirmIsInMemory(stampedWords))
            {
                IsOnline = false;
                Trace.TraceEvent(TraceEventType.Information, 0, "{0} RefreshIsOnline: offline because detected router card configuration is invalid", this);
                return;
            }
            IsOnline = true;
            Trace.TraceEvent(TraceEventType.Information, 0, "{0} RefreshIsOnline: device is online", this);
        }

        private void HandleCardSignalFlowsChanged(object sender, EventArgs e)
        {
            // Keeps the driver's signal flows identical to the card's whenever the card raises a
            // change.
            SignalFlows = Card.SignalFlows;
        }

        private void HandleCardIsActiveChanged(object sender, EventArgs e)
        {
            // Card activity is one of the online conditions, so any change re-evaluates the online
            // state.
            RefreshIsOnline();
        }

        private void HandleCardFirmwareVersionsChanged(object sender, EventArgs e)
        {
            OnFirmwareVersionsChanged();
        }

        /// <summary>
        /// Used as the name fallback installed in HandleEnvironmentChanged.
        /// </summary>
        private string GetFallbackName()
        {
            return DefaultName;
        }

        #endregion
    }
}
