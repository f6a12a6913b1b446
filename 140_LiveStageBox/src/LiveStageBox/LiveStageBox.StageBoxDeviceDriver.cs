/*
 * Provides the shared base for stage box drivers, each of which owns one router card occupying a
 * 1024-word block at offset 0 of its host's memory. The constructor creates the card and
 * subscribes to its events, so signal flows, online state and firmware versions follow the card.
 * Memory updates arrive through HandleMemoryChanged and are forwarded to the card; a card that
 * becomes active marks the device as auto-detected. I/O is built in three sub-hosts, numbered 1
 * for audio, 2 for GPIO and 3 for MIDI, and GPIO and MIDI are taken from the card.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using PRIRORA.BulkIO;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;
using PRIRORA.IOCard;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Connections;
using PRIRORA.Madi;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.RouterCard;
using PRIRORA.RouterCard.Midi;
using PRIRORA.Severity;
using PRIRORA.RalneRen.Platform;
using PRIRORA.RalneRen.Platform.IO;
using PRIRORA.TalbeVik.IO;
using PRIRORA.UtilsLib;
using IBuildsFirmwareVersionData = PRIRORA.RalneRen.Platform.IO.IBuildsFirmwareVersionData;

namespace LiveStageBox
{
	internal abstract class StageBoxDeviceDriver : BulkIODeviceDriver, IControllableDevice, IMemoryContext,
		IHandlesAsyncMemoryChanges, IHostsRouterCard, IDaisyChainable
	{
		/// <summary>
		/// Created once in the constructor and disposed with this driver. Every memory, settings,
		/// version and I/O call below goes through it.
		/// </summary>
		private readonly Card041 m_routerCard;

		private bool m_isDaisyChained;

		private ReaderWriter m_readerWriter;

		/// <summary>
		/// Set only by the constructor. It is also reported as IndexOnHost, so the chain position
		/// doubles as the index used for MIDI and version data.
		/// </summary>
		private ushort m_indexInChain;

		/// <summary>
		/// Display names for the sub-hosts. The numbers passed to each SubHost constructor below
		/// (1, 2, 3) match the enum values Audio, Gpio and Midi.
		/// </summary>
		private static readonly Dictionary<SubHostKind, string> s_subHostNames = new Dictionary<SubHostKind, string>
		{
			{SubHostKind.Audio, "Audio"},
			{SubHostKind.Gpio, "GPIO"},
			{SubHostKind.Midi, "MIDI"}
		};

		public enum SubHostKind
		{
			Audio = 1,

			Gpio,

			Midi
		}

		public override ushort IndexOnHost { get { return IndexInChain; } }

		public Card041 RouterCard041 { get { return m_routerCard; } }

		public Card041 RouterCard { get { return RouterCard041; } }

		public ReaderWriter ReaderWriter {
			get { return m_readerWriter; }
			private set { m_readerWriter = value; }
		}

		/// <summary>
		/// Together with BlockOffset this fixes the device's window as words 0 through 1023. Range
		/// checks and the memory read in RefreshIsOnline depend on these two values.
		/// </summary>
		public uint BlockSize { get { return 1024; } }

		public uint BlockOffset { get { return 0; } }

		public Encoding TextEncoding { get { return Encoding.Unicode; } }

		/// <summary>
		/// Returns null while the driver has no host. Otherwise it fetches the MADI connector
		/// service from the host and returns that connector's controller.
		/// </summary>
		public MemoryController MemoryController
		{
			get
			{
				var host = Host;
				if (host == null) return null;
				return host.Services.Get<MadiConnector>().MemoryController;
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
				if (environment == null) return null;
				return environment.Services.Get<IProvidesOperatingLevel>();
			}
		}

		public override CommunicationsProtocol CommunicationsProtocol { get { return MadiCommunicationsProtocol.Instance; } }

		protected override string BulkIOName { get { return s_subHostNames[SubHostKind.Audio]; } }

		bool IDaisyChainable.IsDaisyChained
		{
			get { return m_isDaisyChained; }
			set
			{
				// Assigning the current value again does nothing. A real change re-assigns
				// DefaultName, unless the user has given the device a custom name.
				if (m_isDaisyChained == value) return;
				m_isDaisyChained = value;
				if (!HasCustomName) Name = DefaultName;
			}
		}

		public ushort IndexInChain
		{
			get { return m_indexInChain; }
			private set { m_indexInChain = value; }
		}

		/// <summary>
		/// The card is disposed only on an explicit dispose. The finally block makes sure the base
		/// cleanup still runs if the card's Dispose throws.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			try
			{
				if (disposing)
				{
					RouterCard041.Dispose();
				}
			}
			finally
			{
				base.Dispose(disposing);
			}
		}

		/// <summary>
		/// The end bound is exclusive: with offset 0 and size 1024, address 1023 is inside and 1024
		/// is not.
		/// </summary>
		bool IControllableDevice.OperatesInMemoryLocation(uint address)
		{
			return address >= BlockOffset && address < BlockOffset + BlockSize;
		}

		protected override void HandleEnvironmentChanged()
		{
			base.HandleEnvironmentChanged();
			Trace.TraceEvent(TraceEventType.Start, 0, "HandleEnvironmentChanged \"{0}\"", this);
			try
			{
				Trace.TraceEvent(TraceEventType.Information, 0, "HandleEnvironmentChanged \"{0}\" updating I/O Net Host", this);
				// The name stored in card memory is pointed at the current net host. The fallback
				// name is attached only when a host exists; with no host the binding is set to
				// null and the fallback is left as it was.
				var solraLorHost = NetHost;
				var nameString = RouterCard041.NameInMemory;
				if (nameString != null)
				{
					nameString.NameableObject = solraLorHost;
					if (solraLorHost != null)
					{
						nameString.Fallback = GetFallbackName;
					}
				}
			}
			finally
			{
				Trace.TraceEvent(TraceEventType.Stop, 0, "HandleEnvironmentChanged \"{0}\"", this);
			}
		}

		protected SubHost BuildBulkIOSubHost(Host netHost)
		{
			// Stores the new sub-host in BulkIOSubHost as well as returning it. Derived drivers
			// call this before building the bulk collection that hangs off it.
			return BulkIOSubHost = new SubHost(netHost, 1, BulkIOName);
		}

		protected override void BuildAndRegisterIO(Host netHost)
		{
			// Base I/O is built first, then GPIO, then MIDI. The GPIO and MIDI collections are
			// attached to this device and also registered as routable in the environment.
			base.BuildAndRegisterIO(netHost);

			BuildGpioIO(netHost);
			BuildMidiIO(netHost);
		}

		private void BuildGpioIO(Host netHost)
		{
			var gpioSubHost =
				new SubHost(netHost, 2, s_subHostNames[SubHostKind.Gpio]);
			var gpioConn = RouterCard041.BuildGpiIO(gpioSubHost, Environment);
			AttachIO(gpioConn.DeviceIOCollection, true);
			gpioConn.RegisterRoutableIO(Environment);
		}

		private void BuildMidiIO(Host netHost)
		{
			var midiSubHost = new SubHost(netHost, 3, s_subHostNames[SubHostKind.Midi]);
			// The MIDI controller is looked up by the host's Id. The card then binds it using this
			// device's index on the host.
			var midiController = Environment.Services.Get<IHasMidiControllers>().GetMidiController(Host.Id);
			var midiConn = RouterCard041.BuildMidiIO(midiSubHost, Environment, midiController, IndexOnHost);
			AttachIO(midiConn.DeviceIOCollection, true);
			midiConn.RegisterRoutableIO(Environment);
		}

		public bool HandleMemoryChanged(MemoryWindow memoryWindow)
		{
			// The window start is turned into an offset within this device's block. With
			// BlockOffset 0, a window starting at 1030 gives offset 1030, which is not below 1024,
			// so the method throws.
			var offset = memoryWindow.StartAddress - BlockOffset;
			if (offset >= BlockSize)
			{
				throw new ArgumentException(@"Memory window is not within range of this stage box", "memoryWindow");
			}

			// Active state is captured before the card applies the change. WasAutoDetected is set
			// only on an inactive-to-active transition, and only when the card accepted the
			// window.
			var haveBeenActive = RouterCard041.IsActive;
			if (!RouterCard041.HandleMemoryChanged(memoryWindow, offset))
			{
				return false;
			}

			if (!haveBeenActive && RouterCard041.IsActive)
			{
				WasAutoDetected = true;
			}
			return true;
		}

		public override bool ApplySettings(int settingsIndex, object settings)
		{
			// Settings the card takes as I/O settings stop here. Otherwise the card gets a second
			// chance through TryApplySettings, whose result is not checked, and the base class
			// decides the returned value.
			if (RouterCard041.TryApplyIOSettings(settingsIndex, settings)) return true;

			RouterCard041.TryApplySettings(settingsIndex, settings);

			if (!base.ApplySettings(settingsIndex, settings)) return false;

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

			var versionDataBuilder = environment.Services.Get<IBuildsFirmwareVersionData>();

			var hostId = host.Id;
			// For host Id 0 the name reads "(MADI 1) " followed by the classification name. The
			// router card entry comes first and the I/O card entries follow, all sharing this
			// name.
			string componentName = string.Format("(MADI {0}) {1}", hostId + 1, Classification.Name);
			List<VersionData> versions = new List<VersionData>
			{
				versionDataBuilder.Get041VersionData(new VersionedComponentInfo(componentName, RouterCard041.FirmwareVersion, hostId, IndexOnHost, false))
			};
			// Enumerating the I/O card data here can throw NotSupportedException for an unknown
			// card variant. That exception leaves GetFirmwareVersions without a result.
			versions.AddRange(GetIOCardVersionData(versionDataBuilder, componentName));
			versionDatas = versions.ToArray();

			Trace.TraceEvent(TraceEventType.Information, 0, "Read firmware versions {0}",
				versionDatas.Select(FormatVersionData).AsString(false, false, " ", null, null));
			return true;
		}

		private static string FormatVersionData(VersionData versionData)
		{
			return string.Format("{0}: {1}", versionData.Name, versionData.CurrentVersion);
		}

		/// <summary>
		/// Lazy sequence over the card slots. Empty slots are skipped, and cardIndex keeps the slot
		/// position, so a gap leaves an unused index rather than shifting later cards.
		/// </summary>
		private IEnumerable<VersionData> GetIOCardVersionData(IBuildsFirmwareVersionData versionDataBuilder, string componentName)
		{
			var host = Host;
			if (host == null) yield break;

			var hostId = host.Id;
			var cardDrivers = RouterCard041.HostedIOCards;
			for (var cardIndex = 0; cardIndex < cardDrivers.Length; cardIndex++)
			{
				var cardDriver = cardDrivers[cardIndex];
				if (cardDriver == null) continue;

				var versionedComponentInfo = new VersionedComponentInfo(componentName, cardDriver.FirmwareVersion, hostId, IndexOnHost, false);
				switch (cardDriver.IOCardConfiguration.Variant)
				{
					case Variant.V023:
						yield return versionDataBuilder.Get023VersionData(versionedComponentInfo, cardIndex);

						break;
					case Variant.V053:
						yield return versionDataBuilder.Get053VersionData(versionedComponentInfo, cardIndex);

						break;
					default:
						throw new NotSupportedException(string.Format("I/O card variant {0}", cardDriver.IOCardConfiguration.Variant));
				}
			}
		}

		/// <summary>
		/// Three checks run in order: host online, router card active, then the card confirming its
		/// configuration in a fresh read of this device's block. The first failing check sets the
		/// device offline and logs the reason; passing all three sets it online.
		/// </summary>
		protected sealed override void RefreshIsOnline()
		{
			if (!HostIsOnline)
			{
				IsOnline = false;
				Trace.TraceEvent(TraceEventType.Information, 0, "{0} RefreshIsOnline: offline because host is offline", this);
				return;
			}

			if (!RouterCard041.IsActive)
			{
				IsOnline = false;
				Trace.TraceEvent(TraceEventType.Information, 0, "{0} RefreshIsOnline: offline because router card is offline", this);
				return;
			}

			var memory = ReaderWriter.GetStampedWords(BlockOffset, BlockSize);
			if (!RouterCard041.ConfirmIsInMemory(memory))
			{
				IsOnline = false;
				Trace.TraceEvent(TraceEventType.Information, 0, "{0} RefreshIsOnline: offline because detected router card configuration is invalid", this);
				return;
			}

			IsOnline = true;
			Trace.TraceEvent(TraceEventType.Information, 0, "{0} RefreshIsOnline: device is online", this);
		}

		private void OnRouterCardSignalFlowsChanged(object sender, EventArgs e)
		{
			SignalFlows = RouterCard041.SignalFlows;
		}

		/// <summary>
		/// Any change in the card's active state re-runs the full online evaluation rather than
		/// copying the flag.
		/// </summary>
		private void OnRouterCardIsActiveChanged(object sender, EventArgs e)
		{
			RefreshIsOnline();
		}

		private void OnRouterCardFirmwareVersionsChanged(object sender, EventArgs e)
		{
			OnFirmwareVersionsChanged();
		}

		private string GetFallbackName()
		{
			return DefaultName;
		}

		/// <summary>
		/// The ReaderWriter is created before the card, and the card receives this driver as its
		/// context.
		/// </summary>
		protected StageBoxDeviceDriver(IHostsDevices host, ushort indexInChain, PRIRORA.RouterCard.Configuration routerCardConfiguration) : base(host)
		{
			IndexInChain = indexInChain;
			ReaderWriter = new ReaderWriter(this);

			m_routerCard = new Card041(this, routerCardConfiguration, 0);

			// The handlers only react to later changes, so the current signal flows are copied
			// once right after subscribing.
			RouterCard041.SignalFlowsChanged += OnRouterCardSignalFlowsChanged;
			RouterCard041.IsActiveChanged += OnRouterCardIsActiveChanged;
			RouterCard041.FirmwareVersionsChanged += OnRouterCardFirmwareVersionsChanged;

			SignalFlows = RouterCard041.SignalFlows;
		}
	}
}
