/*
 * Base driver for stage boxes reached over MADI, wrapping one Card041 router card that interprets
 * the device's 1024-word memory block. The constructor creates the ReaderWriter and the card, then
 * subscribes to the card's events so that SignalFlows, the online state and firmware notifications
 * follow the card. Memory updates enter through HandleMemoryChanged, are converted to an offset
 * within the block and passed to the card; a card that becomes active there marks the device as
 * auto-detected. I/O is built as three sub hosts numbered 1 to 3 (audio, GPIO, MIDI). The device
 * counts as online only when the host is online, the card is active and the card confirms its
 * layout in the block.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using PRIRORA.BulkIO;
using PRIRORA.IOCard;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.Madi;
using PRIRORA.NetworkTypes;
using PRIRORA.RouterCard;
using PRIRORA.RalneRen.Platform.IO;
using PRIRORA.TalbeVik.IO;
using PRIRORA.UtilsLib;

namespace LiveStageBox
{
    abstract class LiveStageBoxDeviceDriver : BulkIODeviceDriver, IControllableDevice, IMemoryContext, IHandlesAsyncMemoryChanges, IHostsRouterCard, IDaisyChainable
    {
        readonly Card041 card;

        /// <summary>
        /// Changed only through IDaisyChainable.IsDaisyChained, whose setter also refreshes the
        /// default name.
        /// </summary>
        bool isDaisyChained;
        ReaderWriter readerWriter;
        ushort indexInChain;

        /// <summary>
        /// IndexInChain and ReaderWriter are assigned before Card041 is constructed with this
        /// driver, so they are already set if the card uses them during construction. SignalFlows
        /// is copied once after subscribing, so it starts in step with the card and then follows
        /// HandleSignalFlowsChanged.
        /// </summary>
        protected LiveStageBoxDeviceDriver(
            IHostsDevices host,
            ushort indexInChain,
            Configuration configuration
            )
            : base(host)
        {
            IndexInChain = indexInChain;
            ReaderWriter = new ReaderWriter(this);
            card = new Card041(this, configuration, 0);

            Card.SignalFlowsChanged += HandleSignalFlowsChanged;
            Card.IsActiveChanged += HandleIsActiveChanged;
            Card.FirmwareVersionsChanged += HandleFirmwareVersionsChanged;
            SignalFlows = Card.SignalFlows;
        }

        /// <summary>
        /// Display names for the sub hosts. The sub host numbers 1, 2 and 3 used in the build
        /// methods are written as literals that equal the SubHostKind values.
        /// </summary>
        static readonly Dictionary<SubHostKind, string> subHostNames = new Dictionary<SubHostKind, string>
        {
            { SubHostKind.Audio, "Audio" },
            { SubHostKind.Gpio, "GPIO" },
            { SubHostKind.Midi, "MIDI" },
        };

        /// <summary>
        /// The position in the daisy chain doubles as the index on the host and is also passed to
        /// the MIDI I/O and to the firmware version data.
        /// </summary>
        public override ushort IndexOnHost => IndexInChain;
        public Card041 Card => card;
        public Card041 RouterCard => Card;

        public ReaderWriter ReaderWriter
        {
            get => readerWriter;
            private set => readerWriter = value;
        }

        /// <summary>
        /// BlockOffset and BlockSize define the word range [0, 1024) that this driver serves.
        /// OperatesInMemoryLocation, HandleMemoryChanged and RefreshIsOnline all use this range.
        /// </summary>
        public uint BlockSize => 1024;

        public uint BlockOffset => 0;
        public Encoding TextEncoding => Encoding.Unicode;

        public MemoryController MemoryController
            => Host?.Services.Get<MadiConnector>().MemoryController;

        IDaisyChainable IMemoryContext.DaisyChainElement => this;
        public IProvidesOperatingLevel OperatingLevel => Environment?.Services.Get<IProvidesOperatingLevel>();

        public override CommunicationsProtocol CommunicationsProtocol => MadiCommunicationsProtocol.Instance;

        #region IDaisyChainable Members

        protected override string BulkIOName => subHostNames[SubHostKind.Audio];

        bool IDaisyChainable.IsDaisyChained
        {
            get => isDaisyChained;
            // Unchanged values return early, so a custom name is never touched and DefaultName is
            // not recomputed. A real change resets Name to DefaultName only when the user has not
            // set a custom name.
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
            get => indexInChain;
            private set => indexInChain = value;
        }

        #endregion

        /// <summary>
        /// The card is disposed only on explicit disposal. The finally block ensures that
        /// base.Dispose still runs if disposing the card throws.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    Card?.Dispose();
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// Example with offset 0 and size 1024: address 1023 is served and 1024 is not.
        /// </summary>
        bool IControllableDevice.OperatesInMemoryLocation(uint memory)
        {
            return memory >= BlockOffset && memory < BlockOffset + BlockSize;
        }

        /// <summary>
        /// Points the card's in-memory name at the current net host. A fallback name is installed
        /// only when there is a net host; with no net host, NameableObject becomes null and any
        /// earlier fallback stays in place.
        /// </summary>
        protected override void HandleEnvironmentChanged()
        {
            base.HandleEnvironmentChanged();

            Trace.TraceEvent(TraceEventType.Start, 0, "HandleEnvironmentChanged \"{0}\"", this);
            try
            {
                Trace.TraceEvent(TraceEventType.Information, 0, "HandleEnvironmentChanged \"{0}\" updating I/O Net Host", this);
                var netHost = NetHost;
                var nameInMemory = Card.NameInMemory;
                if (nameInMemory != null)
                {
                    nameInMemory.NameableObject = netHost;
                    if (netHost != null)
                        nameInMemory.Fallback = GetFallbackName;
                }
            }
            finally
            {
                Trace.TraceEvent(TraceEventType.Stop, 0, "HandleEnvironmentChanged \"{0}\"", this);
            }
        }

        /// <summary>
        /// Stores the new audio sub host (number 1) in BulkIOSubHost as a side effect and returns
        /// the same object.
        /// </summary>
        protected SubHost BuildAudioSubHost(Host netHost)
        {
            return BulkIOSubHost = new SubHost(netHost, 1, BulkIOName);
        }

        /// <summary>
        /// GPIO and MIDI sub hosts are built after the base class's I/O. Each one has its
        /// collection attached, with true passed to AttachIO, and its routable I/O registered with
        /// Environment.
        /// </summary>
        protected override void BuildAndRegisterIO(Host netHost)
        {
            base.BuildAndRegisterIO(netHost);

            BuildAndRegisterGpiIO(netHost);
            BuildAndRegisterMidiIO(netHost);
        }

        void BuildAndRegisterGpiIO(Host netHost)
        {
            var subhost = new SubHost(netHost, 2, subHostNames[SubHostKind.Gpio]);

            var driver = Card.BuildGpiIO(subhost, Environment);

            AttachIO(driver.DeviceIOCollection, true);
            driver.RegisterRoutableIO(Environment);
        }

        void BuildAndRegisterMidiIO(Host netHost)
        {
            var subhost = new SubHost(netHost, 3, subHostNames[SubHostKind.Midi]);
            // The MIDI controller is looked up by Host.Id, the id of this device's host rather
            // than of netHost. Environment is dereferenced here, so it must not be null.
            var midiController = Environment.Services.Get<IHasMidiControllers>().GetMidiController(Host.Id);
            var driver = Card.BuildMidiIO(subhost, Environment, midiController, IndexOnHost);

            AttachIO(driver.DeviceIOCollection, true);
            driver.RegisterRoutableIO(Environment);
        }

        /// <summary>
        /// The subtraction is unsigned, so a start address below BlockOffset wraps to a large value
        /// and is rejected by the same range check. Returns false when the card does not handle the
        /// window. WasAutoDetected is set only when the card changes from inactive to active during
        /// this call.
        /// </summary>
        public bool HandleMemoryChanged(MemoryWindow memoryWindow)
        {
            uint offset = memoryWindow.StartAddress - BlockOffset;
            if (offset >= BlockSize)
                throw new ArgumentException("Memory window is not within range of this stage box", "memoryWindow");
            var wasActive = Card.IsActive;
            if (!Card.HandleMemoryChanged(memoryWindow, offset))
                return false;
            if (!wasActive && Card.IsActive)
                WasAutoDetected = true;
            return true;
        }

        /// <summary>
        /// IO-specific settings take priority and end the call. Otherwise the card's general
        /// settings are applied, their result is ignored, and the base class's result decides the
        /// return value.
        /// </summary>
        public override bool ApplySettings(int settingsIndex, object settings)
        {
            if (Card.TryApplyIOSettings(settingsIndex, settings))
                return true;

            Card.TryApplySettings(settingsIndex, settings);

            if (!base.ApplySettings(settingsIndex, settings))
                return false;
            return true;
        }

        /// <summary>
        /// Returns false with a null array when either Host or Environment is missing. Example: a
        /// host with Id 0 gives the name "(MADI 1) " followed by the classification name. The
        /// router card entry comes first, then one entry per hosted IO card; the capacity of 3 is
        /// only an initial size.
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

            var vdp = environment.Services.Get<IBuildsFirmwareVersionData>();

            int hostIndex = host.Id;
            string driverName = $"(MADI {hostIndex + 1}) {Classification.Name}";

            var versionList = new List<VersionData>(3)
            {
                vdp.Get041VersionData(new VersionedComponentInfo(driverName, Card.FirmwareVersion, hostIndex, IndexOnHost, false))
            };
            versionList.AddRange(GetIOCardVersionData(vdp, driverName));
            versionDatas = versionList.ToArray();

            Trace.TraceEvent(TraceEventType.Information, 0, "Read firmware versions {0}",
                versionDatas.Select(v => $"{v.Name}: {v.CurrentVersion}").AsString(false, false, " "));
            return true;
        }

        /// <summary>
        /// This is a lazy iterator, so it runs inside AddRange in GetFirmwareVersions. Empty card
        /// slots are skipped, but the slot index i is still passed, so the numbering matches the
        /// card positions. An unknown variant throws NotSupportedException out of
        /// GetFirmwareVersions.
        /// </summary>
        IEnumerable<VersionData> GetIOCardVersionData(IBuildsFirmwareVersionData vdp,
            string driverName)
        {
            var host = Host;
            if (host is null)
                yield break;
            int hostIndex = host.Id;
            var cards = Card.HostedIOCards;
            for (int i = 0; i < cards.Length; i++)
            {
                var card = cards[i];
                if (card is null)
                    continue;
                var vci = new VersionedComponentInfo(driverName, card.FirmwareVersion, hostIndex, IndexOnHost, false);

                switch (card.IOCardConfiguration.Variant)
                {
                    case Variant.Converter:
                        yield return vdp.Get023VersionData(vci, i);
                        break;
                    case Variant.AudioDigital:
                        yield return vdp.Get053VersionData(vci, i);
                        break;
                    default:
                        throw new NotSupportedException($"I/O card variant {card.IOCardConfiguration.Variant}");
                }
            }
        }

        /// <summary>
        /// The checks run in order, and the first one that fails sets IsOnline to false and
        /// returns. The full block of stamped words is read only when the host is online and the
        /// card is active.
        /// </summary>
        protected sealed override void RefreshIsOnline()
        {
            if (!HostIsOnline)
            {
                IsOnline = false;
                Trace.TraceEvent(TraceEventType.Information, 0,
                                 "{0} RefreshIsOnline: offline because host is offline", this);
                return;
            }

            if (!Card.IsActive)
            {
                IsOnline = false;
                Trace.TraceEvent(TraceEventType.Information, 0,
                                 "{0} RefreshIsOnline: offline because router card is offline", this);
                return;
            }

            uint[] words = ReaderWriter.GetStampedWords(BlockOffset, BlockSize);
            if (!Card.ConfirmIsInMemory(words))
            {
                IsOnline = false;
                Trace.TraceEvent(TraceEventType.Information, 0,
                                 "{0} RefreshIsOnline: offline because detected router card configuration is invalid", this);
                return;
            }

            IsOnline = true;
            Trace.TraceEvent(TraceEventType.Information, 0,
                             "{0} RefreshIsOnline: device is online", this);
        }

        void HandleSignalFlowsChanged(object sender, EventArgs e)
        {
            SignalFlows = Card.SignalFlows;
        }

        /// <summary>
        /// Any change in the card's activity re-runs the online evaluation.
        /// </summary>
        void HandleIsActiveChanged(object sender, EventArgs e)
        {
            RefreshIsOnline();
        }

        void HandleFirmwareVersionsChanged(object sender, EventArgs e)
        {
            OnFirmwareVersionsChanged();
        }

        private string GetFallbackName() => DefaultName;

        /// <summary>
        /// The values match the sub host numbers used when building the audio, GPIO and MIDI sub
        /// hosts.
        /// </summary>
        public enum SubHostKind
        {
            Audio = 1,
            Gpio = 2,
            Midi = 3
        }
    }
}
