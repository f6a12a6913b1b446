/*
 * Base driver for stage boxes fronted by a Card041 router card. The constructor creates the
 * ReaderWriter and the card, subscribes to the card's signal-flow, activity and firmware events,
 * and copies its current signal flows; from then on those events keep SignalFlows, the online
 * state and firmware notifications up to date. The driver works within a memory block of size 1024
 * at offset 0, reached through the host's MadiConnector. HandleMemoryChanged turns window
 * addresses into block-relative ones for the card. The device counts as online only when the host
 * is online, the card is active and the card confirms itself in freshly read memory. I/O
 * registration adds GPIO and MIDI sub-hosts after the base bulk audio I/O.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using PRIRORA.BulkIO;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Ports;
using PRIRORA.NetworkTypes;
using PRIRORA.RouterCard;
using PRIRORA.TalbeVik.IO;
using PRIRORA.IOCard;
using PRIRORA.Madi;
using PRIRORA.UtilsLib;

namespace LiveStageBox
{
    /// <summary>
    /// Drives a stage box that hosts a router card.
    /// </summary>
    internal abstract class StageBoxDriver : BulkIODeviceDriver, IControllableDevice, IMemoryContext, IHandlesAsyncMemoryChanges, IHostsRouterCard, IDaisyChainable
    {
        #region Constants and Fields

        /// <summary>
        /// Created in the constructor and disposed in Dispose; every memory, settings and version
        /// request is delegated to it.
        /// </summary>
        private readonly Card041 card041;
        /// <summary>
        /// Changed only through the IDaisyChainable setter, which also refreshes a default name.
        /// </summary>
        private bool isDaisyChained;
        private ReaderWriter readerWriter;
        private ushort indexInChain;

        
        /// <summary>
        /// Display names for the sub-hosts; the Audio entry doubles as BulkIOName.
        /// </summary>
        private static readonly Dictionary<SubHostIndex, string> subHostNames = new Dictionary<SubHostIndex, string>
                                                                                                  {
                                                                                                      {SubHostIndex.Audio, "Audio"},
                                                                                                      {SubHostIndex.Gpio, "GPIO"},
                                                                                                      {SubHostIndex.Midi, "MIDI"}
                                                                                                  };

        #endregion

        #region Constructors and Destructors

        
        /// <summary>
        /// The card must exist before its events are subscribed. The handlers run only when an
        /// event is raised, so the card's current signal flows are copied once at the end.
        /// </summary>
        protected StageBoxDriver(IHostsDevices host, ushort indexInChain, Configuration configuration)
            : base(host)
        {
            IndexInChain = indexInChain;

            ReaderWriter = new ReaderWriter(this);

            card041 = new Card041(this, configuration, 0);

            Card041.SignalFlowsChanged += HandleSignalFlowsChanged;
            Card041.IsActiveChanged += HandleIsActiveChanged;
            Card041.FirmwareVersionsChanged += HandleFirmwareVersionsChanged;

            
            SignalFlows = Card041.SignalFlows;
        }

        #endregion

        #region Public Properties

       
        /// <summary>
        /// A stage box is identified on its host by its position in the daisy chain.
        /// </summary>
        public override ushort IndexOnHost
        {
            get { return IndexInChain; }
        }

        public Card041 Card041
        {
            get { return card041; }
        }

        /// <summary>
        /// Exposes the same card under the IHostsRouterCard name.
        /// </summary>
        public Card041 RouterCard
        {
            get { return Card041; }
        }

        public ReaderWriter ReaderWriter
        {
            get { return readerWriter; }
            private set { readerWriter = value; }
        }

        /// <summary>
        /// Gets the size of the memory block that this driver works within.
        /// </summary>
        public uint BlockSize
        {
            get { return 1024U; }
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
        /// Returns null when there is no host. Otherwise the MadiConnector returned by the host's
        /// services is used directly, without a null check.
        /// </summary>
        public MemoryController MemoryController
        {
            get
            {
                var host = Host;

                if (host != null)
                {
                    var madiConnector = host.Services.Get<MadiConnector>();

                    return madiConnector.MemoryController;
                }

                return null;
            }
        }

        IDaisyChainable IMemoryContext.DaisyChainElement
        {
            get { return this; }
        }

        /// <summary>
        /// Looked up from the environment's services on every access, and null while no environment
        /// is set.
        /// </summary>
        public IProvidesOperatingLevel OperatingLevel
        {
            get
            {
                var context = Environment;

                if (context != null)
                {
                    return context.Services.Get<IProvidesOperatingLevel>();
                }

                return null;
            }
        }

        
        public override CommunicationsProtocol CommunicationsProtocol
        {
            
            get { return MadiCommunicationsProtocol.Instance; }
        }

        #endregion

        #region Properties

        
        protected override string BulkIOName
        {
            
            get { return subHostNames[SubHostIndex.Audio]; }
        }

        #endregion

        #region Explicit Interface Properties

        /// <summary>
        /// Assigning the same value does nothing. On a real change, a name that was not set by the
        /// user is reset to DefaultName so it is worked out again, while a custom name is kept.
        /// </summary>
        bool IDaisyChainable.IsDaisyChained
        {
            get { return isDaisyChained; }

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

        #endregion

        #region Properties

        /// <summary>
        /// The zero-based index of this device within the daisy chain behind the host.
        /// </summary>
        public ushort IndexInChain
        {
            get { return indexInChain; }
            private set { indexInChain = value; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// The finally block makes base disposal run even if disposing the card throws.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    Card041.Dispose();
                }
            }

            finally
            {
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// Half-open range: with offset 0 and size 1024, addresses 0 to 1023 match and 1024 does
        /// not.
        /// </summary>
        bool IControllableDevice.OperatesInMemoryLocation(uint address)
        {
            return address >= BlockOffset && address < BlockOffset + BlockSize;
        }

        /// <summary>
        /// Binds the card's in-memory name field to the current net host. The fallback delegate is
        /// set only when there is a host, so clearing the host leaves any earlier fallback in
        /// place.
        /// </summary>
        protected override void HandleEnvironmentChanged()
        {
            base.HandleEnvironmentChanged();

            this.Trace.TraceEvent(TraceEventType.Start, 0, "HandleEnvironmentChanged \"{0}\"", this);

            try
            {
                this.Trace.TraceEvent(TraceEventType.Information, 0, "HandleEnvironmentChanged \"{0}\" updating I/O Net Host", this);

                var netHost = NetHost;
                var nameField = Card041.NameInMemory;

                if (nameField != null)
                {
                    nameField.NameableObject = netHost;

                    if (netHost != null)
                    {
                        nameField.Fallback = GetFallbackName;
                    }
                }
            }

            finally
            {
                this.Trace.TraceEvent(TraceEventType.Stop, 0, "HandleEnvironmentChanged \"{0}\"", this);
            }
        }

        /// <summary>
        /// Stores the audio sub-host in BulkIOSubHost as well as returning it, so later code can
        /// reach it through the property.
        /// </summary>
        protected SubHost CreateBulkIOSubHost(Host netHost)
        {
            return BulkIOSubHost = new SubHost(netHost, (ushort)SubHostIndex.Audio, BulkIOName);
        }

        /// <summary>
        /// Bulk audio I/O is registered first by the base class, then GPIO, then MIDI, each under
        /// its own sub-host index.
        /// </summary>
        protected override void BuildAndRegisterIO(Host netHost)
        {
            base.BuildAndRegisterIO(netHost);

            BuildAndRegisterGpiIO(netHost);
            BuildAndRegisterMidiIO(netHost);
        }

        private void BuildAndRegisterGpiIO(Host netHost)
        {
            var gpiSubHost = new SubHost(netHost, (ushort)SubHostIndex.Gpio, subHostNames[SubHostIndex.Gpio]);
            // Environment is passed on without a null check, so this runs only while an
            // environment is present.
            var gpiIODriver = Card041.BuildGpiIO(gpiSubHost, Environment);

            AttachIO(gpiIODriver.DeviceIOCollection, true);

            gpiIODriver.RegisterRoutableIO(Environment);
        }

        private void BuildAndRegisterMidiIO(Host netHost)
        {
            var midiSubHost = new SubHost(netHost, (ushort)SubHostIndex.Midi, subHostNames[SubHostIndex.Midi]);
            // The MIDI controller is chosen by the host's Id, and both Host and Environment are
            // used without null checks.
            var midiController = Environment.Services.Get<IHasMidiControllers>().GetMidiController(Host.Id);
            var midiIODriver = Card041.BuildMidiIO(midiSubHost, Environment, midiController, IndexOnHost);

            AttachIO(midiIODriver.DeviceIOCollection, true);

            midiIODriver.RegisterRoutableIO(Environment);
        }

        /// <summary>
        /// Returns the card's result. It throws when the window starts outside this block, and only
        /// the start address is checked.
        /// </summary>
        public bool HandleMemoryChanged(MemoryWindow memoryWindow)
        {
            // The subtraction is unsigned, so a start below BlockOffset wraps to a large value and
            // fails the range check. With offset 0, a start of 1000 is passed on as 1000, and a
            // start of 1024 throws.
            var blockAddress = memoryWindow.StartAddress - BlockOffset;

            if (blockAddress >= BlockSize)
            {
                throw new ArgumentException("Memory window is not within range of this stage box", "memoryWindow");
            }

            // The activity before the update is kept so that only a change from inactive to active
            // sets WasAutoDetected; nothing here clears it.
            var wasActive = Card041.IsActive;

            if (!Card041.HandleMemoryChanged(memoryWindow, blockAddress))
            {
                return false;
            }

            if (!wasActive && Card041.IsActive)
            {
                WasAutoDetected = true;
            }

            return true;
        }

        /// <summary>
        /// Settings the card accepts as I/O settings end the call with true. Otherwise the card's
        /// general settings attempt runs and its result is ignored, so the base class alone decides
        /// the return value.
        /// </summary>
        public override bool ApplySettings(int settingsIndex, object settings)
        {
            if (Card041.TryApplyIOSettings(settingsIndex, settings))
            {
                return true;
            }

            Card041.TryApplySettings(settingsIndex, settings);

            if (!base.ApplySettings(settingsIndex, settings))
            {
                return false;
            }

            return true;
        }

        #endregion

        /// <summary>
        /// Returns false with a null array when there is no host or no environment. For host Id 0
        /// the label starts with "(MADI 1) " followed by the classification name. The router card
        /// entry comes first, followed by one entry for each hosted I/O card that is not null.
        /// </summary>
        public override bool GetFirmwareVersions(out VersionData[] versionDatas)
        {
            var host = Host;

            if (host == null)
            {
                versionDatas = null;
                return false;
            }

            var environment = Environment;

            if (environment == null)
            {
                versionDatas = null;
                return false;
            }

            var versionDataService = environment.Services.Get<IBuildsFirmwareVersionData>();
            var hostId = host.Id;
            var name = string.Concat("(MADI ", hostId + 1, ") ", Classification.Name);

            var versionDataList = new List<VersionData>(3) {versionDataService.Get041VersionData(new VersionedComponentInfo(name, Card041.FirmwareVersion, hostId, IndexOnHost, false))};

            versionDataList.AddRange(GetIOCardVersionData(versionDataService, name));

            versionDatas = versionDataList.ToArray();

            Trace.TraceEvent(TraceEventType.Information, 0, "Read firmware versions {0}", versionDatas.Select(versionData => string.Format("{0}: {1}", versionData.Name, versionData.CurrentVersion)).AsString());

            return true;
        }

        /// <summary>
        /// This iterator runs lazily during AddRange and checks the host again. Each card keeps its
        /// slot number as cardIndex, so for slots [null, card] the card is reported with index 1.
        /// </summary>
        private IEnumerable<VersionData> GetIOCardVersionData(IBuildsFirmwareVersionData versionDataService, string name)
        {
            var host = Host;

            if (host == null)
            {
                yield break;
            }

            var hostId = host.Id;
            var cardDrivers = Card041.HostedIOCards;
            var count = cardDrivers.Length;

            for (var cardIndex = 0; cardIndex < count; cardIndex++)
            {
                var cardDriver = cardDrivers[cardIndex];

                if (cardDriver == null)
                {
                    continue;
                }

                var info = new VersionedComponentInfo(name, cardDriver.FirmwareVersion, hostId, IndexOnHost, false);

                var variant = cardDriver.IOCardConfiguration.Variant;

                switch (variant)
                {
                    case Variant.AnalogueAndGpio:
                        yield return versionDataService.Get023VersionData(info, cardIndex);
                        break;

                    case Variant.Madi:
                        yield return versionDataService.Get053VersionData(info, cardIndex);
                        break;

                    // Any variant other than these two throws while the sequence is being
                    // enumerated, which stops GetFirmwareVersions partway through.
                    default:
                        throw new NotSupportedException("I/O card variant " + variant);
                }
            }
        }

        /// <summary>
        /// Each failed check sets IsOnline to false and logs why. Memory is read only after the
        /// host-online and card-active checks have both passed.
        /// </summary>
        protected sealed override void RefreshIsOnline()
        {
            if (!HostIsOnline)
            {
                IsOnline = false;

                this.Trace.TraceEvent(TraceEventType.Information, 0, "{0} RefreshIsOnline: offline because host is offline", this);

                return;
            }

            if (!Card041.IsActive)
            {
                IsOnline = false;

                this.Trace.TraceEvent(TraceEventType.Information, 0, "{0} RefreshIsOnline: offline because router card is offline", this);

                return;
            }

            // Reads the whole block from BlockOffset with BlockSize, the same range that
            // OperatesInMemoryLocation accepts.
            var words = ReaderWriter.GetStampedWords(BlockOffset, BlockSize);

            if (!Card041.ConfirmIsInMemory(words))
            {
                IsOnline = false;

                this.Trace.TraceEvent(TraceEventType.Information, 0, "{0} RefreshIsOnline: offline because detected router card configuration is invalid", this);

                return;
            }

            IsOnline = true;

            this.Trace.TraceEvent(TraceEventType.Information, 0, "{0} RefreshIsOnline: device is online", this);
        }

        private void HandleSignalFlowsChanged(object sender, EventArgs e)
        {
            SignalFlows = Card041.SignalFlows;
        }

        /// <summary>
        /// A change in card activity can flip the online state, so the full check runs again.
        /// </summary>
        private void HandleIsActiveChanged(object sender, EventArgs e)
        {
            RefreshIsOnline();
        }

        private void HandleFirmwareVersionsChanged(object sender, EventArgs e)
        {
            OnFirmwareVersionsChanged();
        }

        /// <summary>
        /// Used as the name field's fallback, so it returns the driver's current DefaultName at the
        /// time of the call.
        /// </summary>
        private string GetFallbackName()
        {
            return this.DefaultName;
        }

        #region Nested type: SubHostIndex

        /// <summary>
        /// Audio is 1, Gpio is 2 and Midi is 3; these values are cast to ushort to become the
        /// sub-host indexes.
        /// </summary>
        public enum SubHostIndex
        {
            Audio = 1,
            Gpio,
            Midi
        } ;

        #endregion
    }
}
