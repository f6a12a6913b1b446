/*
 * Base stage box driver that wraps one router card and exposes it through a 1024-word memory
 * window at offset 0. The constructor creates the card, subscribes to its signal flow, activity
 * and firmware events, and copies its current signal flows; those events then keep SignalFlows,
 * online state and firmware notifications in step with the card. Memory changes are passed into
 * the card with a window-relative offset, and a card turning active during that call marks the
 * driver as auto-detected. I/O is built in three sub-hosts, audio, GPIO and MIDI, whose ids come
 * from the nested enum and whose names come from subHostNames.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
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
    internal abstract class LineInvokerOutlineAttribute : BulkIODeviceDriver,
      IControllableDevice, IMemoryContext, IHandlesAsyncMemoryChanges,
      IHostsRouterCard, IDaisyChainable
    {
        /// <summary>
        /// Created once in the constructor and disposed by this driver in Dispose.
        /// </summary>
        readonly Card041 routerCard;
        bool isDaisyChained;
        ReaderWriter readerWriter;
        ushort indexInChain;

        /// <summary>
        /// Display names for the three sub-hosts, keyed by the enum whose numeric values 1, 2 and 3
        /// are also used as the sub-host ids.
        /// </summary>
        static readonly Dictionary<ContextQueueOutlineAttribute, string> subHostNames = new Dictionary<ContextQueueOutlineAttribute, string>() {
            { LineInvokerOutlineAttribute.ContextQueueOutlineAttribute.lockCache, "Audio" },
            { LineInvokerOutlineAttribute.ContextQueueOutlineAttribute.lastLog, "GPIO" },
            { LineInvokerOutlineAttribute.ContextQueueOutlineAttribute.userDataMap, "MIDI" }
        };

        protected LineInvokerOutlineAttribute(IHostsDevices
          host, ushort daisyChainIndex,
          Configuration configuration) : base(host)
          
        {
            // IndexInChain also serves as IndexOnHost, which the MIDI I/O and firmware version
            // data use.
            IndexInChain = daisyChainIndex;
            ReaderWriter = new ReaderWriter(this);
            routerCard = new Card041(this, configuration, 0);
            RemoveOutlineAndReplacePage.SignalFlowsChanged +=
              HandleSignalFlowsChanged;
            ((Card)RemoveOutlineAndReplacePage).IsActiveChanged +=
              HandleIsActiveChanged;
            RemoveOutlineAndReplacePage.FirmwareVersionsChanged +=
              HandleFirmwareVersionsChanged;
            // Copied once here because HandleSignalFlowsChanged only runs when the card's flows
            // change later.
            SignalFlows = RemoveOutlineAndReplacePage.SignalFlows;
        }

        public override ushort IndexOnHost => IndexInChain;

        /// <summary>
        /// Sub This driver
        /// </summary>
        public Card041 RemoveOutlineAndReplacePage => routerCard;

        /// <summary>
        /// Interface for access to router card
        /// </summary>
        public Card041 RouterCard => RemoveOutlineAndReplacePage;

        /// <summary>
        /// Object that reads from and writes to a MemoryController
        /// </summary>
        public ReaderWriter ReaderWriter { get => readerWriter; 
            private set => readerWriter = value; }

        /// <summary>
        /// Size in words of this driver's addressable memory chunk
        /// </summary>
        public uint BlockSize => 1024;

        /// <summary>
        /// Address offset in words of this driver's addressable memory chunk
        /// </summary>
        public uint BlockOffset => 0;

        /// <summary>
        /// Encoding to use to convert strings to and from bytes
        /// </summary>
        public System.Text.Encoding TextEncoding => System.Text.Encoding.Unicode;

        /// <summary>
        /// This device's memory bank
        /// </summary>
        public MemoryController MemoryController =>
          Host?.Services.Get<MadiConnector>().MemoryController;

        /// <summary>
        /// Memory accesses made through this context use this driver itself as the daisy-chain
        /// element.
        /// </summary>
        IDaisyChainable IMemoryContext.DaisyChainElement => this;

        /// <summary>
        /// This driver's operating level provider, used to track the level of control it has over memory
        /// </summary>
        public IProvidesOperatingLevel OperatingLevel => Environment?.Services.Get<IProvidesOperatingLevel>();

        /// <summary>
        /// Communications protocol using this driver
        /// </summary>
        public override CommunicationsProtocol CommunicationsProtocol =>
          MadiCommunicationsProtocol.Instance;

        /// <summary>
        /// The bulk audio I/O takes the lockCache entry, so it is named "Audio".
        /// </summary>
        protected override string BulkIOName => subHostNames[LineInvokerOutlineAttribute.ContextQueueOutlineAttribute.lockCache];

        /// <summary>
        /// Is this driver daisy chained?
        /// </summary>
        bool IDaisyChainable.IsDaisyChained
        {
            get => isDaisyChained;
            set
            {
                // Ignoring an unchanged value keeps the name from being rewritten on every
                // assignment.
                if (isDaisyChained == value)
                {
                    return;
                }

                isDaisyChained = value;
                // A user-chosen name is kept; otherwise Name is reset to DefaultName after the
                // chained state changes.
                if (!HasCustomName)
                {
                    Name = DefaultName;
                }
            }
        }
        public ushort IndexInChain { get => indexInChain; private set => indexInChain = value; }

        protected override void Dispose(bool disposing)
        {
            // The finally block makes sure the base class is disposed even if disposing the router
            // card throws; the card is disposed only on explicit disposal.
            try
            {
                if (disposing)
                {
                    RemoveOutlineAndReplacePage.Dispose();
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        bool IControllableDevice.OperatesInMemoryLocation(uint memoryAddress)
        {
            // Half-open range from BlockOffset to BlockOffset + BlockSize, so with offset 0 and
            // size 1024 address 1023 is inside and 1024 is not.
            return memoryAddress >= BlockOffset &&
              memoryAddress < BlockOffset + BlockSize;
        }

        protected override void HandleEnvironmentChanged()
        {
            base.HandleEnvironmentChanged();
            Trace.TraceEvent(
              TraceEventType.Start, 0,
              "HandleEnvironmentChanged \"{0}\"", this);

            try
            {
                Trace.TraceEvent(
                  TraceEventType.Information, 0,
                  "HandleEnvironmentChanged \"{0}\" updating I/O Net Host", this);
                // The card's memory name is pointed at the net host even when that host is null,
                // but the default-name fallback is installed only for a real host.
                var netHost = NetHost;
                var name = RemoveOutlineAndReplacePage.NameInMemory;
                if (name != null)
                {
                    name.NameableObject = netHost;
                    if (netHost != null)
                    {
                        name.Fallback = GetDefaultName;
                    }
                }
            }
            finally
            {
                Trace.TraceEvent(
                  TraceEventType.Stop, 0,
                  "HandleEnvironmentChanged \"{0}\"", this);
            }
        }

        protected SubHost EnableViewAndReplacePage(Host
          netHost)
        {
            // Stores the new sub-host in BulkIOSubHost and returns it; id 1 matches lockCache and
            // the name is the audio name.
            return BulkIOSubHost =
              new SubHost(netHost, 1, BulkIOName);
        }

        protected override void BuildAndRegisterIO(Host netHost)
        {
            // Base audio I/O is built first, then GPIO and MIDI, each in its own sub-host.
            base.BuildAndRegisterIO(netHost);
            BuildAndRegisterGpioIO(netHost);
            BuildAndRegisterMidiIO(netHost);
        }
        /// <summary>
        /// Builds and registers the GPIO of the router card
        /// </summary>
        /// <param name="netHost"></param>
        private void BuildAndRegisterGpioIO(Host netHost)
        {
            var view = new SubHost(netHost, 
                ((ushort)ContextQueueOutlineAttribute.lastLog), subHostNames[LineInvokerOutlineAttribute.ContextQueueOutlineAttribute.lastLog]);
            var routerIO = RemoveOutlineAndReplacePage.BuildGpiIO(
              view, Environment);
            // The card's GPIO collection is attached to this driver and then registered as
            // routable in the environment.
            AttachIO(routerIO.DeviceIOCollection, true);
            routerIO.RegisterRoutableIO(Environment);
        }
        
        private void BuildAndRegisterMidiIO(Host netHost)
        {
            var view = new SubHost(netHost,
                ((ushort)ContextQueueOutlineAttribute.userDataMap), subHostNames[LineInvokerOutlineAttribute.ContextQueueOutlineAttribute.userDataMap]);
            // The MIDI controller is looked up by this driver's host id, and the card also
            // receives the driver's index on that host.
            var midiController = Environment.Services.Get<IHasMidiControllers>().GetMidiController(Host.Id);
            var routerIO = RemoveOutlineAndReplacePage.BuildMidiIO(
              view, Environment, midiController, (int)IndexOnHost);
            AttachIO(routerIO.DeviceIOCollection, true);
            routerIO.RegisterRoutableIO(Environment);
        }

        /// <summary>
        /// Called by the device detector when memory of this controller changed
        /// </summary>
        /// <param name="memoryWindow">Memory window that changed</param>
        public bool HandleMemoryChanged(MemoryWindow memoryWindow)
        {
            // Converts the start address to an offset inside this driver's block; with BlockOffset
            // 0 a window starting at 1030 gives offset 1030, which is at or past 1024 and is
            // rejected.
            var offset = memoryWindow.StartAddress - BlockOffset;
            if (offset >= BlockSize)
            {
                throw new ArgumentException(
                  "Memory window is not within range of this stage box",
                  "memoryWindow");
            }

            // Activity is sampled before the card processes the change so a transition from
            // inactive to active can be detected afterwards.
            var wasActive = ((Card)RemoveOutlineAndReplacePage).IsActive;
            if (!RemoveOutlineAndReplacePage.HandleMemoryChanged(
              memoryWindow, offset))
            {
                // When the card reports the change as not handled, the auto-detect check is
                // skipped and false is returned.
                return false;
            }

            if (!wasActive && ((Card)RemoveOutlineAndReplacePage).IsActive)
            {
                // We autodetected, snap this device driver online
                //
                WasAutoDetected = true;
            }
            return true;
        }
        public override bool ApplySettings(int settingsIndex, object settings)
        {
            // I/O settings accepted by the card end the call with true; otherwise the card's
            // general settings are tried and the result then comes from the base class alone.
            if (RemoveOutlineAndReplacePage.TryApplyIOSettings(
              settingsIndex, settings))
            {
                return true;
            }
            else
            {
                RemoveOutlineAndReplacePage.TryApplySettings(settingsIndex, settings);
            }
            if (!base.ApplySettings(settingsIndex, settings))
            {
                return false;
            }
            return true;
        }


        public override bool GetFirmwareVersions(
          out VersionData[] versionDatas)
        {
            // Both the host and the environment are required; without either, no versions are
            // returned and the call reports false.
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

            var provider = environment.Services
              .Get<IBuildsFirmwareVersionData>();
            var hostId = host.Id;
            // For host id 0 this gives "(MADI 1) " followed by the classification name, since the
            // host id is shown one-based.
            var name = "(MADI " + (hostId + 1) + ") " +
              Classification.Name;
            var componentInfo = new VersionedComponentInfo(name,
              RemoveOutlineAndReplacePage.FirmwareVersion, hostId, IndexOnHost, false);
            // The router card's own version comes first, followed by one entry per hosted I/O
            // card.
            var datas = new List<VersionData>(3) // Card041, Card023, Card053
            {
                provider.Get041VersionData(componentInfo)
            };
            // GetIOCardVersionData is lazy, so its NotSupportedException for an unknown variant
            // surfaces here during AddRange.
            datas.AddRange(GetIOCardVersionData(provider, name));
            versionDatas = datas.ToArray();
            Trace.TraceEvent(TraceEventType.Information, 0,
              "Read firmware versions {0}",
              versionDatas.Select(v => $"{v.Name}: {v.CurrentVersion}")
                 .AsString(false, false, " "));

            return true;
        }

        IEnumerable<VersionData> GetIOCardVersionData(IBuildsFirmwareVersionData
          provider,
           string
          name)
        {
            var host = Host;
            if (host == null)
            {
                yield break;
            }

            var hostId = host.Id;
            var cards = RemoveOutlineAndReplacePage.HostedIOCards;
            // index is the slot position, so empty slots are skipped but later cards keep their
            // own slot numbers.
            for (var index = 0; index < cards.Length; index++)
            {
                var card = cards[index];
                if (card == null)
                {
                    continue;
                }

                var component = new VersionedComponentInfo(
                  name, card.FirmwareVersion,
                  hostId, IndexOnHost, false);

                // Note: This is LiveStageBox code where there is a 1024 word window available
                switch (card.IOCardConfiguration.Variant)
                {
                    case Variant.Digital:
                        yield return provider.Get023VersionData(
                          component, index);
                        break;

                    case Variant.Analog:
                        yield return provider.Get053VersionData(
                          component, index);
                        break;

                    default:
                        throw new NotSupportedException(
                          $"I/O card variant {card.IOCardConfiguration.Variant}");
                }
            }
        }

        protected sealed override void RefreshIsOnline()
        {
            // Checks run from broadest to narrowest: host online, card active, then the card
            // confirming its configuration in a fresh read of the whole 1024-word block; the first
            // failure sets IsOnline false, traces the reason and returns.
            if (!HostIsOnline)
            {
                IsOnline = false;
                Trace.TraceEvent(
                  TraceEventType.Information, 0,
                  "{0} RefreshIsOnline: offline because host is offline", this);
                return;
            }

            if (!((Card)RemoveOutlineAndReplacePage).IsActive)
            {
                IsOnline = false;
                Trace.TraceEvent(
                  TraceEventType.Information, 0,
                  "{0} RefreshIsOnline: offline because router card is offline", 
                      this);
                return;
            }

            var memory = ReaderWriter.GetStampedWords(
              BlockOffset, BlockSize);
            if (!RemoveOutlineAndReplacePage.ConfirmIsInMemory(memory))
            {
                IsOnline = false;
                Trace.TraceEvent(
                  TraceEventType.Information, 0,
                  "{0} RefreshIsOnline: offline because detected router card configuration is invalid",
                  this);
                return;
            }

            IsOnline = true;
            Trace.TraceEvent(TraceEventType.Information, 0,
              "{0} RefreshIsOnline: device is online", this);
        }

        private void HandleSignalFlowsChanged(object sender, EventArgs e)
        {
            SignalFlows = RemoveOutlineAndReplacePage.SignalFlows;
        }

        /// <summary>
        /// Any change in card activity re-runs the full online check.
        /// </summary>
        private void HandleIsActiveChanged(object sender, EventArgs e)
        {
            RefreshIsOnline();
        }

        private void HandleFirmwareVersionsChanged(object sender, EventArgs e)
        {
            // Forwards the card's firmware change as this driver's own firmware-changed
            // notification.
            OnFirmwareVersionsChanged();
        }

        /// <summary>
        /// Used as the memory name fallback, so DefaultName is read when the fallback is needed
        /// rather than when it is installed.
        /// </summary>
        private string GetDefaultName()
        {
            return DefaultName;
        }

        /// <summary>
        /// Values double as sub-host ids: 1 audio, 2 GPIO, 3 MIDI.
        /// </summary>
        public enum ContextQueueOutlineAttribute
        {
            lockCache = 1,
            lastLog = 2,
            userDataMap = 3
        }
    }
}
