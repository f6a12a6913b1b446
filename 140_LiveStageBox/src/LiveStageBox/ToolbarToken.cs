/*
 * Shared base for the stage box drivers, wrapping one Card041 that it exposes as both RouterCard
 * and AudioIODriverReference. The constructor wires the card's signal flow, activity and firmware
 * events to this driver, so signal flows are mirrored, online state is recomputed and firmware
 * changes are raised again. Memory changes inside the 1024-word block at offset 0 are forwarded to
 * the card, and RefreshIsOnline reads that block back to confirm the card's configuration.
 * Building I/O adds GPIO and MIDI sub-hosts to the base audio one, and firmware versions are
 * gathered for the card and each hosted I/O card.
 */
using System;
using System.Diagnostics;
using System.Text;
using System.Linq;
using System.Collections.Generic;
using PRIRORA.UtilsLib;
using PRIRORA.RalneRen.Platform.IO;
using PRIRORA.TalbeVik.IO;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;
using PRIRORA.BulkIO;
using PRIRORA.RouterCard;
using PRIRORA.IOCard;
using PRIRORA.Madi;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using PRIRORA.SolraLor.Domains;

namespace LiveStageBox
{
    internal abstract class ToolbarToken : BulkIODeviceDriver, IControllableDevice, IMemoryContext, IHandlesAsyncMemoryChanges, IHostsRouterCard, IDaisyChainable
    {
        private readonly Card041 cardTable;
        private bool isDaisyChained;
        /// <summary>
        /// The values double as sub-host indices: Audio is 1, so Gpio is 2 and Midi is 3. These
        /// match the numbers passed to SubHost in BuildAndRegisterBulkIO, BuildgpioIO and
        /// BuildMidiIO.
        /// </summary>
        public enum QueueSettings
        {
            Audio = 1,
            Gpio,
            Midi
        }

        private static readonly Dictionary<QueueSettings, string> Names = new Dictionary<QueueSettings, string>()
        {
            {QueueSettings.Audio, "Audio"},
            {QueueSettings.Gpio, "GPIO"},
            {QueueSettings.Midi, "MIDI"}
        };

        /// <summary>
        /// The card is created before the event subscriptions that read it. SignalFlows is copied
        /// once at the end, so the driver starts in step with the card before any
        /// SignalFlowsChanged arrives.
        /// </summary>
        protected ToolbarToken(IHostsDevices host, ushort predicateIndex, Configuration configuration)
            : base(host)
        {
            this.IndexInChain = predicateIndex;
            this.ReaderWriter = new ReaderWriter(this);
            this.cardTable = new Card041(this, configuration, 0);
            this.AudioIODriverReference.SignalFlowsChanged += this.AudioDriver_SignalFlowChanged;
            this.AudioIODriverReference.IsActiveChanged += this.AudioInterface_IsActiveChanged;
            this.AudioIODriverReference.FirmwareVersionsChanged += this.AudioDriver_FirmwareVersionChanged;
            this.SignalFlows = this.AudioIODriverReference.SignalFlows;
        }

        public override ushort IndexOnHost
        {
            get { return IndexInChain; }
        }

        public Card041 RouterCard
        {
            get { return this.cardTable; }
        }

        public Card041 AudioIODriverReference
        {
            get { return this.cardTable; }
        }

        public ReaderWriter ReaderWriter { get; private set; }

        /// <summary>
        /// Together with BlockOffset, this defines the memory range [0, 1024) used by
        /// OperatesInMemoryLocation, HandleMemoryChanged and RefreshIsOnline.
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

        public MemoryController MemoryController
        {
            get
            {
                var host = this.Host;
                // Returns null when the driver has no host; otherwise the controller comes from
                // the host's MadiConnector service.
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
                var environment = this.Environment;
                return environment == null ? null : environment.Services.Get<IProvidesOperatingLevel>();
            }

        }


        public override CommunicationsProtocol CommunicationsProtocol
        {
            get { return MadiCommunicationsProtocol.Instance; }
        }

        protected override string BulkIOName
        {
            get { return Names[QueueSettings.Audio]; }
        }

        bool IDaisyChainable.IsDaisyChained
        {
            get { return isDaisyChained; }
            set
            {
                // An unchanged value returns early, so Name is not rewritten. On a real change,
                // Name is reset to DefaultName only when HasCustomName is false.
                if(isDaisyChained == value)
                {
                    return;
                }
                isDaisyChained = value;
                if(!HasCustomName)
                {
                    Name = DefaultName;
                }
            }
        }

        public ushort IndexInChain { get; private set; }


        protected override void Dispose(bool disposing)
        {
            try
            {
                // The card is disposed only on explicit disposal. The finally block makes base
                // cleanup run even if disposing the card throws.
                if (disposing)
                {
                    this.AudioIODriverReference.Dispose();
                }
            }
            finally
            {
                base.Dispose(disposing);
            }

        }


        bool IControllableDevice.OperatesInMemoryLocation(uint address)
        {
            // This is a half-open range check: with offset 0 and size 1024, address 1023 is inside
            // and 1024 is not.
            return address >= this.BlockOffset && address < this.BlockOffset + this.BlockSize;
        }

        protected override void HandleEnvironmentChanged()
        {
            base.HandleEnvironmentChanged();
            this.Trace.TraceEvent(TraceEventType.Start, 0, "HandleEnvironmentChanged \"{0}\"", this);

            try
            {
                this.Trace.TraceEvent(TraceEventType.Information, 0, "HandleEnvironmentChanged \"{0}\" updating I/O Net Host", this);

                var solraLorHost = this.NetHost;

                // Without a name in memory there is nothing to bind. NameableObject is set even
                // when the net host is null, but the GetSubDeviceName fallback is attached only
                // when a host exists. The finally block pairs the Start and Stop traces, including
                // on early returns.
                var nameString = cardTable.NameInMemory;
                if (nameString == null)
                    return;

                nameString.NameableObject = solraLorHost;
                if(solraLorHost == null)
                    return;

                nameString.Fallback = GetSubDeviceName;
            }
            finally
            {
                this.Trace.TraceEvent(TraceEventType.Stop, 0, "HandleEnvironmentChanged \"{0}\"", this);
            }
        }

        protected SubHost BuildAndRegisterBulkIO(Host netHost)
        {
            // Audio uses sub-host index 1, and the new sub-host is also stored in BulkIOSubHost.
            return this.BulkIOSubHost = new SubHost(netHost, 1, this.BulkIOName);
        }

        /// <summary>
        /// Base registration runs first, then GPIO, then MIDI. Each attaches its I/O collection to
        /// this driver before registering routable I/O with the environment.
        /// </summary>
        protected override void BuildAndRegisterIO(Host netHost)
        {
            base.BuildAndRegisterIO(netHost);
            BuildgpioIO(netHost);
            BuildMidiIO(netHost);
        }

        private void BuildgpioIO(Host netHost)
        {
            var netSubhost = new SubHost(netHost, 2, Names[QueueSettings.Gpio]);
            var gpiIODriver = this.cardTable.BuildGpiIO(netSubhost, this.Environment);
            this.AttachIO(gpiIODriver.DeviceIOCollection, true);

            gpiIODriver.RegisterRoutableIO(this.Environment);
        }

        private void BuildMidiIO(Host netHost)
        {
            var netSubhost = new SubHost(netHost, 3, Names[QueueSettings.Midi]);
            // The MIDI controller is looked up by the host's Id, and IndexOnHost tells the card
            // which position it occupies.
            var midiController = Environment.Services.Get<IHasMidiControllers>().GetMidiController(Host.Id);
            var midiIODriver = this.cardTable.BuildMidiIO(netSubhost, Environment, midiController, (int)IndexOnHost);

            this.AttachIO(midiIODriver.DeviceIOCollection, true);
            midiIODriver.RegisterRoutableIO(this.Environment);
        }

        public bool HandleMemoryChanged(MemoryWindow memoryWindow)
        {
            // Because BlockOffset is 0, offset equals the window start: a window starting at 1030
            // gives 1030 ≥ 1024 and throws. WasAutoDetected is set only when this change moves the
            // card from inactive to active. If the card returns false, the method returns before
            // that check.
            var offset = memoryWindow.StartAddress - this.BlockOffset;
            if (offset >= this.BlockSize)
            {
                throw new ArgumentException("Memory window is not within range of this stage box", "memoryWindow");
            }
            var wasActive = this.AudioIODriverReference.IsActive;
            if (!this.AudioIODriverReference.HandleMemoryChanged(memoryWindow, offset))
                return false;
            if (!wasActive && this.AudioIODriverReference.IsActive)
            {
                WasAutoDetected = true;
            }
            return true;
        }

        public override bool ApplySettings(int settingsIndex, object settings)
        {
            // I/O settings are tried first and end the call when accepted. Otherwise the card's
            // general settings are applied with their outcome ignored, and the base class's result
            // becomes the return value.
            if (this.AudioIODriverReference.TryApplyIOSettings(settingsIndex, settings))
            {
                return true;
            }
            this.AudioIODriverReference.TryApplySettings(settingsIndex, settings);
            if (!base.ApplySettings(settingsIndex, settings))
            {
                return false;
            }
            return true;
        }

        public override bool GetFirmwareVersions(out VersionData[] versionDatas)
        {
            // Without a host or an environment no versions can be built, so false is returned with
            // a null array.
            var host = this.Host;
            if (host == null)
            {
                versionDatas = null;
                return false;
            }
            var environment = this.Environment;
            if (environment == null)
            {
                versionDatas = null;
                return false;
            }
            var firmwaveProvider = environment.Services.Get<IBuildsFirmwareVersionData>();

            var hubId = host.Id;
            // Host ids are shown one-based: host Id 0 gives "(MADI 1) " followed by the
            // classification name.
            var componentName = string.Format("(MADI {0}) {1}", hubId + 1, this.Classification.Name);
            var cardInfo = new VersionedComponentInfo(componentName, this.AudioIODriverReference.FirmwareVersion,
                hubId, (int)IndexOnHost, false);
            // The card's own entry comes first, then one entry per hosted I/O card. The lazy
            // iterator runs inside AddRange, so an unsupported variant's exception surfaces here.
            var list = new List<VersionData>(3) { firmwaveProvider.Get041VersionData(cardInfo) };
            list.AddRange(this.GetIOCardFirmwareVersions(firmwaveProvider, componentName));
            versionDatas = list.ToArray();
            this.Trace.TraceEvent(TraceEventType.Information, 0, "Read firmware versions {0}",
                versionDatas.Select(v => string.Format("{0}: {1}", v.Name, v.CurrentVersion)).AsString(false, false, " "));
            return true;
        }

        private IEnumerable<VersionData> GetIOCardFirmwareVersions(IBuildsFirmwareVersionData firmwareProvider,
            string hubComponentName)
        {
            var host = this.Host;
            if (host == null)
            {
                yield break;
            }
            var hostId = host.Id;
            var cards = this.AudioIODriverReference.HostedIOCards;
            // Null slots are skipped but i keeps counting, so each entry carries its slot position
            // rather than its order among the present cards.
            for (var i = 0; i < cards.Length; ++i)
            {
                var card = cards[i];
                if (card == null)
                {
                    continue;
                }
                var cardInfo = new VersionedComponentInfo(hubComponentName, card.FirmwareVersion, hostId,
                    (int)this.IndexOnHost, false);
                // Variant A and B cards get different version data, and any other variant throws
                // NotSupportedException.
                switch (card.IOCardConfiguration.Variant)
                {
                    case Variant.A:
                        yield return firmwareProvider.Get023VersionData(cardInfo, i);
                        break;
                    case Variant.B:
                        yield return firmwareProvider.Get053VersionData(cardInfo, i);
                        break;
                    default:
                        throw new NotSupportedException("I/O card variant " + card.IOCardConfiguration.Variant);
                }
            }
        }
        /// <summary>
        /// The checks run in order: host online, then card active, then card configuration
        /// confirmed in a freshly read block. The first check that fails sets IsOnline false and
        /// traces its reason.
        /// </summary>
        protected sealed override void RefreshIsOnline()
        {
            if (!this.HostIsOnline)
            {
                this.IsOnline = false;
                this.Trace.TraceEvent(TraceEventType.Information, 0, "{0} RefreshIsOnline: offline because host is offline", this);
                return;
            }
            if (!this.AudioIODriverReference.IsActive)
            {
                this.IsOnline = false;
                this.Trace.TraceEvent(TraceEventType.Information, 0, "{0} RefreshIsOnline: offline because router card is offline", this);
                return;
            }
            var data = this.ReaderWriter.GetStampedWords(this.BlockOffset, this.BlockSize);
            if (!this.AudioIODriverReference.ConfirmIsInMemory(data))
            {
                this.IsOnline = false;
                this.Trace.TraceEvent(TraceEventType.Information, 0, "{0} RefreshIsOnline: offline because detected router card configuration is invalid", this);
                return;
            }
            this.IsOnline = true;
            this.Trace.TraceEvent(TraceEventType.Information, 0, "{0} RefreshIsOnline: device is online", this);
        }

        private void AudioDriver_SignalFlowChanged(object sender, EventArgs e)
        {
            this.SignalFlows = this.AudioIODriverReference.SignalFlows;
        }

        private void AudioInterface_IsActiveChanged(object sender, EventArgs e)
        {
            this.RefreshIsOnline();
        }

        private void AudioDriver_FirmwareVersionChanged(object sender, EventArgs e)
        {
            this.OnFirmwareVersionsChanged();
        }

        private string GetSubDeviceName()
        {
            return DefaultName;
        }
    }
}
