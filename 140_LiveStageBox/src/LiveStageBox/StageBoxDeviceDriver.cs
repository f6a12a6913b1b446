/*
 * Base driver for stage boxes that wraps one Card041 router card and exposes a 1024-word memory
 * block starting at address 0. The constructor creates the card from the subclass's configuration
 * and subscribes to its events, so signal flows, online state and firmware-version notifications
 * follow the card. Memory windows pass through HandleMemoryChanged to the card, and
 * RefreshIsOnline combines host state, card state and a memory check. I/O is built as numbered
 * sub-hosts: audio 1 from the base class, then GPIO 2 and MIDI 3. Firmware versions are gathered
 * from the router card and each occupied I/O card slot.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PRIRORA.TalbeVik.IO;
using PRIRORA.Severity;
using PRIRORA.RalneRen.Platform.IO;
using PRIRORA.BulkIO;
using PRIRORA.RouterCard;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;
using PRIRORA.IOCard;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.RouterCard.Midi;
using PRIRORA.Madi;
using PRIRORA.UtilsLib;

namespace LiveStageBox
{
    /// <summary>
    /// Base class for stage box device drivers.
    /// </summary>
    internal abstract class StageBoxDeviceDriver : BulkIODeviceDriver, IControllableDevice, IMemoryContext, IHandlesAsyncMemoryChanges, IHostsRouterCard, IDaisyChainable
    {
        /// <summary>
        /// Created once in the constructor and disposed in Dispose when disposing is true.
        /// </summary>
        readonly Card041 routerCard;

        bool isDaisyChained;

        ReaderWriter readerWriter;

        ushort indexInChain;

        /// <summary>
        /// The card is created after IndexInChain and ReaderWriter are set, and SignalFlows is
        /// copied once after subscribing so it has a value before any SignalFlowsChanged event.
        /// </summary>
        protected StageBoxDeviceDriver(IHostsDevices host, ushort index, Configuration configuration)
            : base(host)
        {
            IndexInChain = index;

            ReaderWriter = new ReaderWriter(this);
            
            routerCard = new Card041(this, configuration, 0);

            RouterCard041.SignalFlowsChanged += HandleSignalFlowsChanged;
            RouterCard041.IsActiveChanged += HandleIsActiveChanged;
            RouterCard041.FirmwareVersionsChanged += HandleFirmwareVersionsChanged;
            
            SignalFlows = RouterCard041.SignalFlows;
        }

        /// <summary>
        /// Display names of the sub-hosts; the numbers passed to SubHost for audio, GPIO and MIDI
        /// are 1, 2 and 3, the same as the SubHostType values.
        /// </summary>
        private static readonly Dictionary<SubHostType, string> SubHostNames = new Dictionary<SubHostType, string>
        {
            { SubHostType.Audio, "Audio" },
            { SubHostType.Gpio, "GPIO" },
            { SubHostType.Midi, "MIDI" },
        };

        public override ushort IndexOnHost => IndexInChain;

        public Card041 RouterCard041 => routerCard;

        public Card041 RouterCard => RouterCard041;

        public ReaderWriter ReaderWriter
        {
            get => readerWriter;
            private set => readerWriter = value;
        }

        /// <summary>
        /// Together with BlockOffset this fixes the address range 0 to 1023 used by
        /// OperatesInMemoryLocation, HandleMemoryChanged and RefreshIsOnline.
        /// </summary>
        public uint BlockSize => 1024;
        public uint BlockOffset => 0;
        public Encoding TextEncoding => Encoding.Unicode;
        /// <summary>
        /// Yields null when Host is null; the null-conditional does not guard the result of
        /// Services.Get.
        /// </summary>
        public MemoryController MemoryController => Host?.Services.Get<MadiConnector>().MemoryController;
        IDaisyChainable IMemoryContext.DaisyChainElement => this;
        public IProvidesOperatingLevel OperatingLevel => Environment?.Services.Get<IProvidesOperatingLevel>();

        public override CommunicationsProtocol CommunicationsProtocol => MadiCommunicationsProtocol.Instance;

        protected override string BulkIOName => SubHostNames[SubHostType.Audio];

        /// <summary>
        /// Setting the same value returns early; on a real change a name the user has not
        /// customised is reassigned from DefaultName.
        /// </summary>
        bool IDaisyChainable.IsDaisyChained
        {
            get => isDaisyChained;
            set
            {
                if (isDaisyChained == value)
                    return;

                isDaisyChained = value;

                if (!HasCustomName)
                    Name = DefaultName;
            }
        }

        public ushort IndexInChain
        {
            get => indexInChain;
            private set => indexInChain = value;
        }

        /// <summary>
        /// The finally block makes base disposal run even if disposing the router card throws.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                    RouterCard041.Dispose();
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// With offset 0 and size 1024, address 1023 is inside and 1024 is outside.
        /// </summary>
        bool IControllableDevice.OperatesInMemoryLocation(uint address) => address >= BlockOffset && address < BlockOffset + BlockSize;

        protected override void HandleEnvironmentChanged()
        {
            base.HandleEnvironmentChanged();
            Trace.TraceEvent(System.Diagnostics.TraceEventType.Start, 0, "HandleEnvironmentChanged \"{0}\"", this);
            try
            {
                Trace.TraceInformation("HandleEnvironmentChanged \"{0}\" updating I/O Net Host", this);

                // When NetHost is null the card's name becomes unbound and any Fallback set
                // earlier is left as it was.
                var netHost = NetHost;

                var nameInMemory = RouterCard041.NameInMemory;
                if (nameInMemory != null)
                {
                    nameInMemory.NameableObject = netHost;
                    if (netHost != null)
                        nameInMemory.Fallback = GetFallbackName;
                }
            }
            finally
            {
                Trace.TraceEvent(System.Diagnostics.TraceEventType.Stop, 0, "HandleEnvironmentChanged \"{0}\"", this);
            }
        }

        /// <summary>
        /// Assigns BulkIOSubHost as a side effect and returns the same sub-host.
        /// </summary>
        protected SubHost CreateAudioSubHost(Host netHost) => BulkIOSubHost = new SubHost(netHost, 1, BulkIOName);

        /// <summary>
        /// The base call builds the audio I/O before GPIO and MIDI are added.
        /// </summary>
        protected override void BuildAndRegisterIO(Host netHost)
        {
            base.BuildAndRegisterIO(netHost);

            BuildAndRegisterGpiIO(netHost);

            BuildAndRegisterMidiIO(netHost);
        }

        void BuildAndRegisterGpiIO(Host netHost)
        {
            var host = new SubHost(netHost, 2, SubHostNames[SubHostType.Gpio]);
            var driver = RouterCard041.BuildGpiIO(host, Environment);
            AttachIO(driver.DeviceIOCollection, true);
            driver.RegisterRoutableIO(Environment);
        }

        void BuildAndRegisterMidiIO(Host netHost)
        {
            var midiHost = new SubHost(netHost, 3, SubHostNames[SubHostType.Midi]);
            // Host is dereferenced here without a null check, so this needs an attached host.
            var controller = Environment.Services.Get<IHasMidiControllers>().GetMidiController(Host.Id);
            var midiIODriver = RouterCard041.BuildMidiIO(midiHost, Environment, controller, (int)IndexOnHost);
            AttachIO(midiIODriver.DeviceIOCollection, true);
            midiIODriver.RegisterRoutableIO(Environment);
        }

        /// <summary>
        /// The subtraction is on uint, so a start below BlockOffset would wrap to a large value and
        /// fail the range check; with offset 0 a start of 1500 throws.
        /// </summary>
        public bool HandleMemoryChanged(MemoryWindow memoryWindow)
        {
            var relAddr = memoryWindow.StartAddress - BlockOffset;
            if (relAddr >= BlockSize)
                throw new System.ArgumentException("Memory window is not within range of this stage box", nameof(memoryWindow));

            var wasActive = RouterCard041.IsActive;
            if (!RouterCard041.HandleMemoryChanged(memoryWindow, relAddr))
                return false;

            // WasAutoDetected is set only when this window switches the card from inactive to
            // active, not while it stays active.
            if (!wasActive && RouterCard041.IsActive)
                WasAutoDetected = true;

            return true;
        }

        /// <summary>
        /// I/O settings taken by the card return true without reaching the base class; otherwise
        /// the card's TryApplySettings result is ignored and the base result decides.
        /// </summary>
        public override bool ApplySettings(int settingsIndex, object settings)
        {
            if (RouterCard041.TryApplyIOSettings(settingsIndex, settings))
                return true;

            RouterCard041.TryApplySettings(settingsIndex, settings);

            if (!base.ApplySettings(settingsIndex, settings))
                return false;

            return true;
        }

        /// <summary>
        /// Returns false with a null array when there is no host or no environment.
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

            var firmwareVersionsProvider = environment.Services.Get<IBuildsFirmwareVersionData>();

            var hostId = host.Id;

            // Host Id 0 gives "(MADI 1)" followed by the classification name.
            var baseName = $"(MADI {hostId + 1}) {Classification.Name}";

            // The router card's entry always comes first; 3 is only the list's initial capacity.
            var result = new List<VersionData>(3) { firmwareVersionsProvider.Get041VersionData(new VersionedComponentInfo(baseName, RouterCard041.FirmwareVersion, hostId, IndexOnHost, false)) };
            result.AddRange(GetIOCardVersions(firmwareVersionsProvider, baseName));

            // ToArray runs the lazy GetIOCardVersions iterator, so a NotSupportedException for an
            // unknown card variant is thrown here.
            versionDatas = result.ToArray();
            Trace.TraceInformation("Read firmware versions {0}", versionDatas.Select(versionData => $"{versionData.Name}: {versionData.CurrentVersion}").AsString());

            return true;
        }

        /// <summary>
        /// Empty slots are skipped, and the slot index passed on is the array position, so slot
        /// numbers may have gaps.
        /// </summary>
        IEnumerable<VersionData> GetIOCardVersions(IBuildsFirmwareVersionData firmwareVersionsProvider, string baseName)
        {
            var ioCards = RouterCard041.HostedIOCards;
            var hostId = Host?.Id;
            if (hostId == null)
                yield break;

            for (var slotNo = 0; slotNo < ioCards.Length; slotNo++)
            {
                var ioCard = ioCards[slotNo];
                if (ioCard == null)
                    continue;

                var baseComponentInfo = new VersionedComponentInfo($"{baseName} {ioCard.CardName}", ioCard.FirmwareVersion, hostId.Value, IndexOnHost, false);

                switch (ioCard.IOCardConfiguration.Variant)
                {
                    case Variant._023:
                        yield return firmwareVersionsProvider.Get023VersionData(baseComponentInfo, slotNo);
                        break;

                    case Variant._053:
                        yield return firmwareVersionsProvider.Get053VersionData(baseComponentInfo, slotNo);
                        break;

                    default:
                        throw new System.NotSupportedException($"I/O card variant {ioCard.IOCardConfiguration.Variant}");
                }
            }
        }

        /// <summary>
        /// Checks run from cheapest to most costly, so the block is read from memory only when both
        /// the host is online and the card is active.
        /// </summary>
        protected sealed override void RefreshIsOnline()
        {
            if (!HostIsOnline)
            {
                IsOnline = false;
                Trace.TraceInformation("{0} RefreshIsOnline: offline because host is offline", this);
                return;
            }

            if (!RouterCard041.IsActive)
            {
                IsOnline = false;
                Trace.TraceInformation("{0} RefreshIsOnline: offline because router card is offline", this);
                return;
            }

            // Reads the whole block, addresses 0 to 1023, for the card to confirm its
            // configuration.
            var memory = ReaderWriter.GetStampedWords(BlockOffset, BlockSize);
            if (!RouterCard041.ConfirmIsInMemory(memory))
            {
                IsOnline = false;
                Trace.TraceInformation("{0} RefreshIsOnline: offline because detected router card configuration is invalid", this);
                return;
            }

            IsOnline = true;
            Trace.TraceInformation("{0} RefreshIsOnline: device is online", this);
        }

        private void HandleSignalFlowsChanged(object sender, System.EventArgs e) => SignalFlows = RouterCard041.SignalFlows;

        /// <summary>
        /// Each change in the card's active state re-runs the full online check.
        /// </summary>
        private void HandleIsActiveChanged(object sender, System.EventArgs e) => RefreshIsOnline();

        private void HandleFirmwareVersionsChanged(object sender, System.EventArgs e) => OnFirmwareVersionsChanged();

        /// <summary>
        /// Passed as a delegate, so DefaultName is read each time the fallback is used, not when it
        /// is assigned.
        /// </summary>
        private string GetFallbackName() => DefaultName;

        public enum SubHostType
        {
            Audio = 1,
            Gpio = 2,
            Midi = 3,
        }
    }
}
