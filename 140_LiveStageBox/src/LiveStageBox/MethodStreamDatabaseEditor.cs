/*
 * Base driver for the stage box models. It owns one router card object and forwards memory,
 * settings, I/O building and firmware queries to it, while mirroring the card's state back into
 * the driver. The constructor creates the reader/writer and the router card, then subscribes to
 * the card's signal-flow, activity and firmware events so SignalFlows, the online state and
 * firmware notifications follow the card. Online status is re-evaluated whenever the card's
 * activity changes, by checking host, card and the memory block contents in turn. I/O is
 * registered as three sub-hosts, audio, GPIO and MIDI, numbered 1 to 3.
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
using PRIRORA.RouterCard.Midi;
using PRIRORA.TalbeVik.IO;
using PRIRORA.UtilsLib;
using Host = PRIRORA.SolraLor.Domains.Host;

namespace LiveStageBox
{
    internal abstract class MethodStreamDatabaseEditor : BulkIODeviceDriver, IControllableDevice, IMemoryContext, IHandlesAsyncMemoryChanges, IHostsRouterCard, IDaisyChainable
    {
        /// <summary>
        /// Created once in the constructor, exposed under two property names and disposed with the
        /// driver.
        /// </summary>
        private readonly Card041 routerCard;

        private bool isDaisyChained;

        private ReaderWriter readerWriter;

        private ushort indexInChain;

        protected MethodStreamDatabaseEditor(IHostsDevices host, ushort indexInChain,
            Configuration routerCardConfiguration)
            : base(host)
        {
            IndexInChain = indexInChain;
            ReaderWriter = new ReaderWriter(this);

            // Must precede the subscriptions below, which reach the card through
            // FindResourceAndExtractControl, a property that returns this field.
            routerCard = new Card041(this, routerCardConfiguration, 0);

            FindResourceAndExtractControl.SignalFlowsChanged += HandleRouterCardSignalFlowsChanged;
            FindResourceAndExtractControl.IsActiveChanged += HandleRouterCardIsActiveChanged;
            FindResourceAndExtractControl.FirmwareVersionsChanged += HandleRouterCardFirmwareVersionsChanged;

            // Seeds SignalFlows with the card's current value, since the handler only runs on
            // later changes.
            SignalFlows = FindResourceAndExtractControl.SignalFlows;
        }

        /// <summary>
        /// Display names of the three sub-hosts. BulkIOName uses the audio entry, and the GPIO and
        /// MIDI builders use theirs. The SubHost numbers 1, 2 and 3 passed below equal the enum
        /// values of the matching keys.
        /// </summary>
        private static readonly Dictionary<DatabaseContextDatabaseEditor, string> subHostNames =
            new Dictionary<DatabaseContextDatabaseEditor, string>
            {
                {DatabaseContextDatabaseEditor.outputID, "Audio"},
                {DatabaseContextDatabaseEditor.firstLog, "GPIO"},
                {DatabaseContextDatabaseEditor.timerHandle, "MIDI"}
            };

        /// <summary>
        /// The position in the daisy chain doubles as the index on the host, and is also passed to
        /// the MIDI builder and the firmware version info.
        /// </summary>
        public override ushort IndexOnHost
        {
            get { return IndexInChain; }
        }

        public Card041 FindResourceAndExtractControl
        {
            get { return routerCard; }
        }

        public Card041 RouterCard
        {
            get { return FindResourceAndExtractControl; }
        }

        public ReaderWriter ReaderWriter
        {
            get { return readerWriter; }
            private set { readerWriter = value; }
        }

        public uint BlockSize
        {
            // 0x100*4 = 1024; used as the length of the block read in RefreshIsOnline and as the
            // upper bound of the addresses this device claims.
            get { return 0x100*4; }
        }

        /// <summary>
        /// With the block starting at 0, the device answers for addresses 0 through 1023.
        /// </summary>
        public uint BlockOffset
        {
            get { return 0; }
        }

        public Encoding TextEncoding
        {
            get { return Encoding.Unicode; }
        }

        public MemoryController MemoryController
        {
            get
            {
                var host = Host;
                // Null when there is no host; otherwise read from the host's MadiConnector
                // service.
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
            get { return subHostNames[DatabaseContextDatabaseEditor.outputID]; }
        }

        bool IDaisyChainable.IsDaisyChained
        {
            get { return isDaisyChained; }
            // Repeated assignments of the same value are ignored. On a real change, a name the
            // user has not customised is reset from DefaultName, which is read after the flag is
            // stored.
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

        /// <summary>
        /// The router card is released only on an explicit dispose; the finally makes the base
        /// cleanup run even if disposing the card throws.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    FindResourceAndExtractControl.Dispose();
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        bool IControllableDevice.OperatesInMemoryLocation(uint address)
        {
            // Half-open range: with offset 0 and size 1024, address 1023 is inside and 1024 is
            // not.
            return address >= BlockOffset && address < BlockOffset + BlockSize;
        }

        protected override void HandleEnvironmentChanged()
        {
            base.HandleEnvironmentChanged();

            Trace.TraceEvent(TraceEventType.Start, 0, "HandleEnvironmentChanged \"{0}\"", this);
            try
            {
                Trace.TraceEvent(TraceEventType.Information, 0,
                    "HandleEnvironmentChanged \"{0}\" updating I/O Net Host", this);
                // The router card's name storage is bound to the current network host, which may
                // be null; the fallback to DefaultName is installed only when a host exists.
                var netHost = NetHost;
                var nameInMemory = FindResourceAndExtractControl.NameInMemory;
                if (nameInMemory != null)
                {
                    nameInMemory.NameableObject = netHost;
                    if (netHost != null)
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

        protected SubHost GenerateDriveAndExtractControl(Host netHost)
        {
            // The created sub-host is both stored in BulkIOSubHost and returned.
            return BulkIOSubHost = new SubHost(netHost, 1, BulkIOName);
        }

        protected override void BuildAndRegisterIO(Host netHost)
        {
            // The base registration runs first; GPIO and MIDI I/O are then added on sub-hosts 2
            // and 3, each attached to this driver and registered as routable.
            base.BuildAndRegisterIO(netHost);

            BuildAndRegisterGpiIO(netHost);
            BuildAndRegisterMidiIO(netHost);
        }

        private void BuildAndRegisterGpiIO(Host netHost)
        {
            var subHost = new SubHost(netHost, 2, subHostNames[DatabaseContextDatabaseEditor.firstLog]);
            var gpiIoDriver = FindResourceAndExtractControl.BuildGpiIO(subHost, Environment);
            AttachIO(gpiIoDriver.DeviceIOCollection, true);
            gpiIoDriver.RegisterRoutableIO(Environment);
        }

        private void BuildAndRegisterMidiIO(Host netHost)
        {
            var subHost = new SubHost(netHost,
                3, subHostNames[DatabaseContextDatabaseEditor.timerHandle]);

            // The MIDI controller is looked up by the host's Id, and the chain index is passed
            // alongside it to the builder.
            var midiController = Environment.Services.Get<IHasMidiControllers>().GetMidiController(Host.Id);
            var midiIoDriver = FindResourceAndExtractControl.BuildMidiIO(subHost, Environment, midiController, IndexOnHost);
            AttachIO(midiIoDriver.DeviceIOCollection, true);
            midiIoDriver.RegisterRoutableIO(Environment);
        }

        public bool HandleMemoryChanged(MemoryWindow memoryWindow)
        {
            // The subtraction is unsigned, so a start address below BlockOffset would wrap to a
            // large value and also fail the range check.
            var offset = memoryWindow.StartAddress - BlockOffset;
            if (offset >= BlockSize)
            {
                throw new ArgumentException("Memory window is not within range of this stage box", "memoryWindow");
            }

            // Activity is sampled before the card processes the window so that a change from
            // inactive to active can be recognised and the device flagged as auto-detected; the
            // flag is never cleared here.
            var wasActive = FindResourceAndExtractControl.IsActive;
            if (!FindResourceAndExtractControl.HandleMemoryChanged(memoryWindow, offset))
            {
                return false;
            }

            if (!wasActive && FindResourceAndExtractControl.IsActive)
            {
                WasAutoDetected = true;
            }

            return true;
        }

        public override bool ApplySettings(int settingsIndex, object settings)
        {
            // I/O settings accepted by the card end the call. Otherwise the card is offered the
            // settings as general settings, and the base class's result decides the return value.
            if (FindResourceAndExtractControl.TryApplyIOSettings(settingsIndex, settings))
            {
                return true;
            }

            FindResourceAndExtractControl.TryApplySettings(settingsIndex, settings);

            if (!base.ApplySettings(settingsIndex, settings))
            {
                return false;
            }

            return true;
        }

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

            var firmwareVersionDataBuilder = environment.Services.Get<IBuildsFirmwareVersionData>();

            var hostId = host.Id;

            // For example, host Id 0 gives the prefix "(MADI 1) " followed by the classification
            // name.
            var componentName = "(MADI " + (hostId + 1) + ") " + Classification.Name;

            // The router card's entry comes first, followed by one entry per fitted I/O card;
            // capacity 3 is only an initial size.
            var enumerate = new List<VersionData>(3)
            {
                firmwareVersionDataBuilder.Get041VersionData(new VersionedComponentInfo(componentName,
                    FindResourceAndExtractControl.FirmwareVersion, hostId, IndexOnHost, false))
            };
            // GetIOCardVersionData is lazy, so its exception for an unknown variant surfaces here
            // during AddRange.
            enumerate.AddRange(GetIOCardVersionData(firmwareVersionDataBuilder, componentName));
            versionDatas = enumerate.ToArray();

            Trace.TraceEvent(TraceEventType.Information, 0, "Read firmware versions {0}",
                versionDatas.Select(versionData => string.Format("{0}: {1}", versionData.Name, versionData.CurrentVersion))
                    .AsString(false, false, " "));
            return true;
        }

        private IEnumerable<VersionData> GetIOCardVersionData(IBuildsFirmwareVersionData firmwareVersionDataBuilder, string componentName)
        {
            var host = Host;
            if (host == null)
            {
                yield break;
            }

            var hostId = host.Id;
            var cardDrivers = FindResourceAndExtractControl.HostedIOCards;

            // Empty card slots are skipped, but the slot index is still passed on, so each entry
            // keeps its slot position.
            for (var index = 0; index < cardDrivers.Length; index++)
            {
                var cardDriver = cardDrivers[index];
                if (cardDriver != null)
                {
                    var versionedComponentInfo =
                        new VersionedComponentInfo(componentName,
                            cardDriver.FirmwareVersion, hostId, IndexOnHost, false);

                    var variant = cardDriver.IOCardConfiguration.Variant;
                    // Analogue and digital cards use different builder methods; any other variant
                    // throws instead of yielding an entry.
                    switch (variant)
                    {
                        case Variant.Analogue:
                            yield return firmwareVersionDataBuilder.Get023VersionData(versionedComponentInfo, index);
                            break;

                        case Variant.Digital:
                            yield return firmwareVersionDataBuilder.Get053VersionData(versionedComponentInfo, index);
                            break;

                        default:
                            throw new NotSupportedException("I/O card variant " + variant);
                    }
                }
            }
        }

        /// <summary>
        /// Checks run in order: host online, router card active, then a fresh read of the whole
        /// 1024-word block that the card must confirm. Each failure sets the device offline and
        /// traces the reason.
        /// </summary>
        protected sealed override void RefreshIsOnline()
        {
            if (!HostIsOnline)
            {
                IsOnline = false;
                Trace.TraceEvent(TraceEventType.Information, 0, "{0} RefreshIsOnline: offline because host is offline",
                    this);
                return;
            }

            if (!FindResourceAndExtractControl.IsActive)
            {
                IsOnline = false;
                Trace.TraceEvent(TraceEventType.Information, 0,
                    "{0} RefreshIsOnline: offline because router card is offline", this);
                return;
            }

            var memory = ReaderWriter.GetStampedWords(BlockOffset, BlockSize);

            var hardwareId = FindResourceAndExtractControl.ConfirmIsInMemory(memory);
            if (!hardwareId)
            {
                IsOnline = false;
                Trace.TraceEvent(TraceEventType.Information, 0,
                    "{0} RefreshIsOnline: offline because detected router card configuration is invalid", this);
                return;
            }

            IsOnline = true;
            Trace.TraceEvent(TraceEventType.Information, 0, "{0} RefreshIsOnline: device is online", this);
        }

        private void HandleRouterCardSignalFlowsChanged(object sender, EventArgs e)
        {
            SignalFlows = FindResourceAndExtractControl.SignalFlows;
        }

        private void HandleRouterCardIsActiveChanged(object sender, EventArgs e)
        {
            // An activity change re-runs the online check, which may flip IsOnline.
            RefreshIsOnline();
        }

        private void HandleRouterCardFirmwareVersionsChanged(object sender, EventArgs e)
        {
            OnFirmwareVersionsChanged();
        }

        private string GetFallbackName()
        {
            // Installed as the name fallback in HandleEnvironmentChanged.
            return DefaultName;
        }

        /// <summary>
        /// Keys of subHostNames, starting at 1.
        /// </summary>
        public enum DatabaseContextDatabaseEditor
        {
            outputID = 1,
            firstLog,
            timerHandle
        }
    }
}
