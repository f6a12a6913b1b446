/*
 * Base driver for a stage box that sits at a given position in a daisy chain on a host and owns
 * one router card object built from its configuration. The box occupies a block of 0x400 addresses
 * at offset zero. Incoming memory windows are rebased onto that block and handed to the router
 * card, and RefreshIsOnline re-reads the block to confirm the card is still there. Router card
 * events for signal flows, active state and firmware versions are forwarded into the driver's own
 * state. Building I/O registers audio, GPIO and MIDI sub hosts with ids 1, 2 and 3.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;

using PRIRORA.BulkIO;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;
using PRIRORA.IOCard;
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
    internal abstract class StageBoxDeviceDriver : BulkIODeviceDriver, IControllableDevice, IMemoryContext, IHandlesAsyncMemoryChanges, IHostsRouterCard, IDaisyChainable
    {
        /// <summary>
        /// Created once in the constructor and disposed by Dispose(true); memory handling, I/O
        /// building and firmware queries go through it.
        /// </summary>
        private readonly Card041 routerCard;
        private bool isDaisyChained;
        private ReaderWriter readerWriter;
        private ushort indexInChain;

        /// <summary>
        /// After subscribing to the card's events it copies the card's current signal flows, so the
        /// driver starts in step with the card before any SignalFlowsChanged event fires.
        /// </summary>
        protected StageBoxDeviceDriver(IHostsDevices host, ushort index, Configuration configuration) : base(host)
        {
            IndexInChain = index;
            ReaderWriter = new ReaderWriter(this);
            routerCard = new Card041(this, configuration, 0);
            HostedRouterCard.SignalFlowsChanged += HandleSignalFlowsChanged;
            HostedRouterCard.IsActiveChanged += HandleIsActiveChanged;
            HostedRouterCard.FirmwareVersionsChanged += HandleFirmwareVersionsChanged;
            SignalFlows = HostedRouterCard.SignalFlows;
        }

        /// <summary>
        /// BulkIOName and the GPIO and MIDI registrations read their names from here, so each enum
        /// value they use needs an entry.
        /// </summary>
        private static readonly Dictionary<SubHostType, string> subHostNames = new Dictionary<SubHostType, string>
        {
            { SubHostType.Audio, "Audio" },
            { SubHostType.Gpio, "GPIO" },
            { SubHostType.Midi, "MIDI" }
        };


        #region IMemoryContext Members
        public override ushort IndexOnHost
        {
            get { return IndexInChain; }
        }

        public Card041 HostedRouterCard
        {
            get { return routerCard; }
        }

        public Card041 RouterCard
        {
            get { return HostedRouterCard; }
        }

        public ReaderWriter ReaderWriter
        {
            get { return readerWriter; }
            private set { readerWriter = value; }
        }

        /// <summary>
        /// With BlockOffset at zero, this size makes the box cover addresses 0x0 through 0x3FF.
        /// </summary>
        public uint BlockSize
        {
            get { return 0x400u; }
        }

        public uint BlockOffset
        {
            get { return 0u; }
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
        #endregion


        #region IIODevice Members
        public override CommunicationsProtocol CommunicationsProtocol
        {
            get { return MadiCommunicationsProtocol.Instance; }
        }
        #endregion


        protected override string BulkIOName
        {
            get { return subHostNames[SubHostType.Audio]; }
        }


        #region IDaisyChainable Members
        /// <summary>
        /// Setting the same value returns early; a real change reapplies DefaultName unless a
        /// custom name has been set, so a user-given name is kept.
        /// </summary>
        bool IDaisyChainable.IsDaisyChained
        {
            get { return isDaisyChained; }
            set
            {
                if (isDaisyChained == value) return;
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


        #region DeviceDriver Members
        /// <summary>
        /// The finally block makes base.Dispose run even if disposing the router card throws.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    HostedRouterCard.Dispose();
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
        #endregion


        #region IControllableDevice Members
        /// <summary>
        /// Half-open range check: with offset 0 and size 0x400, address 0x3FF is inside and 0x400
        /// is not.
        /// </summary>
        bool IControllableDevice.OperatesInMemoryLocation(uint address)
        {
            return address >= BlockOffset && address < BlockOffset + BlockSize;
        }
        #endregion


        #region IHasMidiIO Members
        /// <summary>
        /// Points the router card's in-memory name at the current network host, with DefaultName as
        /// the fallback when a host exists. If the card has no NameInMemory the method returns
        /// early, but the finally block still writes the Stop trace, so Start and Stop stay paired.
        /// </summary>
        protected override void HandleEnvironmentChanged()
        {
            base.HandleEnvironmentChanged();
            Trace.TraceEvent(TraceEventType.Start, 0, "HandleEnvironmentChanged \"{0}\"", this);

            try
            {
                Trace.TraceEvent(TraceEventType.Information, 0, "HandleEnvironmentChanged \"{0}\" updating I/O Net Host", this);
                var netHost = NetHost;
                var nameInMemory = HostedRouterCard.NameInMemory;
                if (nameInMemory == null) return;
                nameInMemory.NameableObject = netHost;
                if (netHost != null) nameInMemory.Fallback = GetFallbackName;
            }
            finally
            {
                Trace.TraceEvent(TraceEventType.Stop, 0, "HandleEnvironmentChanged \"{0}\"", this);
            }
        }

        /// <summary>
        /// Stores the new audio sub host, id 1, in BulkIOSubHost as well as returning it.
        /// </summary>
        protected SubHost BuildAudioSubHost(Host netHost)
        {
            return BulkIOSubHost = new SubHost(netHost, 1, BulkIOName);
        }

        protected override void BuildAndRegisterIO(Host netHost)
        {
            base.BuildAndRegisterIO(netHost);
            RegisterGpiIO(netHost);
            RegisterMidiIO(netHost);
        }

        private void RegisterGpiIO(Host netHost)
        {
            var subHost = new SubHost(netHost, 2, subHostNames[SubHostType.Gpio]);
            var gpiDriver = HostedRouterCard.BuildGpiIO(subHost, Environment);
            AttachIO(gpiDriver.DeviceIOCollection, true);
            gpiDriver.RegisterRoutableIO(Environment);
        }

        private void RegisterMidiIO(Host netHost)
        {
            var subHost = new SubHost(netHost, 3, subHostNames[SubHostType.Midi]);
            // The MIDI controller is chosen by the host id, and the router card gets this box's
            // chain index to build the MIDI I/O.
            var midiController = Environment.Services.Get<IHasMidiControllers>().GetMidiController(Host.Id);
            var midiDriver = HostedRouterCard.BuildMidiIO(subHost, Environment, midiController, IndexOnHost);
            AttachIO(midiDriver.DeviceIOCollection, true);
            midiDriver.RegisterRoutableIO(Environment);
        }
        #endregion


        /// <summary>
        /// Rebases the window onto this box's block and passes it to the router card. Example: a
        /// window starting at 0x10 gives relative address 0x10, while one starting at 0x400 fails
        /// the range check and throws. Returns false when the router card does not handle the
        /// change.
        /// </summary>
        public bool HandleMemoryChanged(MemoryWindow memoryWindow)
        {
            var arg = memoryWindow.StartAddress - BlockOffset;
            if (arg >= BlockSize) throw new ArgumentException("Memory window is not within range of this stage box", "memoryWindow");
            // Captured before the card processes the change so that a transition from inactive to
            // active can be seen; only that transition marks the device as auto-detected.
            var isActive = HostedRouterCard.IsActive;
            if (!HostedRouterCard.HandleMemoryChanged(memoryWindow, arg)) return false;
            if (!isActive && HostedRouterCard.IsActive) WasAutoDetected = true;
            return true;
        }


        #region IIODevice Members
        /// <summary>
        /// I/O settings are tried first and end the call when accepted; otherwise general card
        /// settings are applied and the base class result decides the return value.
        /// </summary>
        public override bool ApplySettings(int settingsIndex, object settings)
        {
            if (HostedRouterCard.TryApplyIOSettings(settingsIndex, settings)) return true;
            HostedRouterCard.TryApplySettings(settingsIndex, settings);
            return base.ApplySettings(settingsIndex, settings) ? true : false;
        }

        /// <summary>
        /// Returns false with null output when there is no host or environment. The list holds the
        /// router card's entry first, then one entry per hosted I/O card. Example: host id 0 gives
        /// a component name starting with "(MADI 1)" followed by the classification name.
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

            var services = environment.Services;
            var builder = services.Get<IBuildsFirmwareVersionData>();
            var id = host.Id;
            var componentName = string.Format("(MADI {0}) {1}", id + 1, Classification.Name);
            var versionedComponentInfo = new VersionedComponentInfo(componentName, HostedRouterCard.FirmwareVersion, id, IndexOnHost, false);
            var list = new List<VersionData>(3)
            {
                builder.Get041VersionData(versionedComponentInfo)
            };
            list.AddRange(GetIOCardVersionData(builder, componentName));
            versionDatas = list.ToArray();
            Trace.TraceEvent(TraceEventType.Information, 0, "Read firmware versions {0}", (from vd in versionDatas select string.Format("{0}: {1}", vd.Name, vd.CurrentVersion)).AsString(false, false, " "));
            return true;
        }

        /// <summary>
        /// This is a lazy iterator, so it runs while AddRange in GetFirmwareVersions enumerates it,
        /// and an unsupported card variant throws NotSupportedException from there. Empty slots are
        /// skipped, but cardIndex stays the slot position, so a gap does not shift the indexes of
        /// later cards.
        /// </summary>
        private IEnumerable<VersionData> GetIOCardVersionData(IBuildsFirmwareVersionData builder, string componentName)
        {
            var host = Host;
            if (host == null) yield break;
            var hostId = host.Id;
            var array = HostedRouterCard.HostedIOCards;
            for (var cardIndex = 0; cardIndex < array.Length; cardIndex++)
            {
                var cardDriver = array[cardIndex];
                if (cardDriver == null) continue;
                var arg = new VersionedComponentInfo(componentName, cardDriver.FirmwareVersion, hostId, IndexOnHost, false);
                switch (cardDriver.IOCardConfiguration.Variant)
                {
                    case Variant.MpxH:
                        yield return builder.Get023VersionData(arg, cardIndex);
                        break;
                    case Variant.MpxB:
                        yield return builder.Get053VersionData(arg, cardIndex);
                        break;
                    default:
                        throw new NotSupportedException("I/O card variant " + cardDriver.IOCardConfiguration.Variant);
                }
            }
        }
        #endregion


        /// <summary>
        /// Checks in order that the host is online, the router card is active, and the card is
        /// confirmed in the stamped words of the whole block. The first failing check sets offline
        /// and stops; only passing all three sets online.
        /// </summary>
        protected sealed override void RefreshIsOnline()
        {
            if (!HostIsOnline)
            {
                IsOnline = false;
                Trace.TraceEvent(TraceEventType.Information, 0, "{0} RefreshIsOnline: offline because host is offline", this);
                return;
            }

            if (!HostedRouterCard.IsActive)
            {
                IsOnline = false;
                Trace.TraceEvent(TraceEventType.Information, 0, "{0} RefreshIsOnline: offline because router card is offline", this);
                return;
            }

            var stampedWords = ReaderWriter.GetStampedWords(BlockOffset, BlockSize);
            if (!HostedRouterCard.ConfirmIsInMemory(stampedWords))
            {
                IsOnline = false;
                Trace.TraceEvent(TraceEventType.Information, 0, "{0} RefreshIsOnline: offline because detected router card configuration is invalid", this);
                return;
            }

            IsOnline = true;
            Trace.TraceEvent(TraceEventType.Information, 0, "{0} RefreshIsOnline: device is online", this);
        }

        private void HandleSignalFlowsChanged(object sender, EventArgs e)
        {
            SignalFlows = HostedRouterCard.SignalFlows;
        }

        private void HandleIsActiveChanged(object sender, EventArgs e)
        {
            RefreshIsOnline();
        }

        private void HandleFirmwareVersionsChanged(object sender, EventArgs e)
        {
            OnFirmwareVersionsChanged();
        }

        private string GetFallbackName()
        {
            return DefaultName;
        }

        /// <summary>
        /// Keys for subHostNames; the numbers match the literal sub host ids 1, 2 and 3 used when
        /// the audio, GPIO and MIDI sub hosts are created.
        /// </summary>
        public enum SubHostType
        {
            Audio = 1,
            Gpio,
            Midi
        }
    }
}
