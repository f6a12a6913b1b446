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
using PRIRORA.LiveStageBox;
using PRIRORA.Madi;
using PRIRORA.NetworkTypes;
using PRIRORA.RouterCard;
using PRIRORA.RouterCard.Midi;
using PRIRORA.TalbeVik.IO;
using PRIRORA.UtilsLib;
using Host = PRIRORA.SolraLor.Domains.Host;
using SubHost = PRIRORA.SolraLor.Domains.SubHost;


namespace LiveStageBox
{
	/// <summary>
	/// Base class for objects that represent stage box I/O device drivers.
	/// </summary>
	/// <threadsafety static="true" instance="true"/>
	internal abstract class StageBoxDeviceDriver : BulkIODeviceDriver, IControllableDevice, IMemoryContext, IHandlesAsyncMemoryChanges, IHostsRouterCard, IDaisyChainable
	{
		/// <summary>
		/// Tracing SubSystem IDs
		/// <seealso cref="StageBoxDeviceDriver.SubSystemNames"/>
		/// </summary>
		public enum SubSystem
		{
			/// <summary>
			/// Audio sub system tracing Id.
			/// </summary>
			Audio = 1,
			/// <summary>
			/// GPIO sub system tracing Id.
			/// </summary>
			Gpio = 2,
			/// <summary>
			/// Midi sub system tracing Id.
			/// </summary>
			Midi = 3
		};


		/// <summary>
		/// Explicit SubSystem Id strings.
		/// <seealso cref="StageBoxDeviceDriver.SubSystem"/>
		/// </summary>
		private static readonly Dictionary<SubSystem, string> SubSystemNames =
			new Dictionary<SubSystem, string>
			{
				{
					SubSystem.Audio,
					"Audio"
				},
				{
					SubSystem.Gpio,
					"GPIO"
				},
				{
					SubSystem.Midi,
					"MIDI"
				}
			};


		/// <summary>
		/// Router card driver of the stage box
		/// </summary>
		private readonly Card041 routerCard;


		/// <summary>
		/// <see langword="true"/> if this device is being used in chained configuration
		/// </summary>
		private bool isDaisyChained;


		/// <summary>
		/// Object used for reading and writing in memory.
		/// </summary>
		private ReaderWriter readerWriter;


		/// <summary>
		/// Index of the stage box in the memory chain.
		/// </summary>
		private ushort indexInChain;


		/// <summary>
		/// Initializes a new instance of the <see cref="StageBoxDeviceDriver"/> class for use in sub-classes.
		/// </summary>
		/// <param name="host">
		///		Object through which access to host objects is provided.
		/// </param>
		/// <param name="index">
		///		Index of this device in any <see cref="IDaisyChainable">daisy-chain</see> that contains it.
		/// </param>
		/// <param name="configuration">
		///		Router card configuration of the stage box.
		/// </param>
		protected StageBoxDeviceDriver(IHostsDevices host, ushort index, Configuration configuration) : base(host)
		{
			// IndexInChain and ReaderWriter are set before the router card is created because the
			// card receives this object as its memory context.
			IndexInChain = index;
			ReaderWriter = new ReaderWriter(this);
			routerCard = new Card041(this, configuration, 0);

			// The handlers are attached before SignalFlows is copied so that any change raised
			// after construction replaces the initial copy.
			RouterCardDriver.SignalFlowsChanged += HandleSignalFlowsChanged;
			RouterCardDriver.IsActiveChanged += HandleIsActiveChanged;
			RouterCardDriver.FirmwareVersionsChanged += HandleFirmwareVersionsChanged;
			SignalFlows = RouterCardDriver.SignalFlows;
		}


		/// <summary>
		///     Gets the index of this object within the host's <see cref="IEnumerable{IODeviceDriver}">list of I/O devices</see>.
		///     Since some <see cref="DeviceDriverBase">device drivers</see> appear as more than one I/O device from the
		///     perspective of a host, it is possible for <see cref="IndexOnHost">index on host</see> values to repeat within that
		///     host.
		/// </summary>
		public override ushort IndexOnHost
		{
			get
			{
				return IndexInChain;
			}
		}


		/// <summary>
		///     Gets a reference to the I/O card driver that is used to produce <see cref="Classification">hardware type</see>
		///     -specific behaviour, particularly in respect of <see cref="SelriFen">signal</see> <see cref="Signal">flow</see>
		///     routing.
		/// </summary>
		public Card041 RouterCardDriver
		{
			get
			{
				return routerCard;
			}
		}


		/// <summary>
		///     Gets a reference to the <see cref="Card041"/> router card driver.
		/// </summary>
		public Card041 RouterCard
		{
			get
			{
				return RouterCardDriver;
			}
		}


		/// <summary>
		/// Gets a reference to the object for reading/writing in memory.
		/// </summary>
		public ReaderWriter ReaderWriter
		{
			get
			{
				return readerWriter;
			}
			private set
			{
				readerWriter = value;
			}
		}


		/// <summary>
		/// Gets the memory block size of this device.
		/// </summary>
		public uint BlockSize
		{
			get
			{
				// With BlockOffset 0 the device owns addresses 0 through 1023;
				// OperatesInMemoryLocation and HandleMemoryChanged both depend on these two
				// values.
				return 1024;
			}
		}
		public uint BlockOffset
		{
			get
			{
				return 0;
			}
		}
		public Encoding TextEncoding
		{
			get
			{
				return Encoding.Unicode;
			}
		}
		public MemoryController MemoryController
		{
			get
			{
				// Both MemoryController and OperatingLevel return null while the device has no
				// host or environment, so callers must check for null.
				return !(Host is null)
				? Host.Services.Get<MadiConnector>().MemoryController
				: null;
			}
		}
		IDaisyChainable IMemoryContext.DaisyChainElement
		{
			get
			{
				return this;
			}
		}

		/// <summary>
		///     Gets an object that can help determine the current operating level (where applicable).
		/// </summary>
		public IProvidesOperatingLevel OperatingLevel
		{
			get
			{
				return !(Environment is null)
					? Environment.Services.Get<IProvidesOperatingLevel>()
					: null;
			}
		}



		/// <summary>
		/// Gets the <see cref="CommunicationsProtocol"/> instance that defines how this memory-controlled device is expected to
		/// communicate with its host.
		/// </summary>
		public override CommunicationsProtocol CommunicationsProtocol
		{
			get { return MadiCommunicationsProtocol.Instance; }
		}


		/// <summary>
		/// Gets a value representing the bulk I/O name of this device.
		/// </summary>
		protected override string BulkIOName
		{
			get
			{
				return SubSystemNames [SubSystem.Audio];
			}
		}


		/// <summary>
		/// Gets or sets a value representing the daisy-chain state of this device.
		/// </summary>
		/// <remarks>
		///     A daisy-chained device can only be connected directly to one host, but as far as memory I/O is concerned, it can
		///     appear as two devices: I/O regions can be made discoverable by one host, while other I/O regions are discoverable
		///     by the other host.
		/// </remarks>
		bool IDaisyChainable.IsDaisyChained
		{
			get
			{
				return isDaisyChained;
			}
			set
			{
				// Setting the same value again does nothing, and a name chosen by the user is
				// never replaced by the default.
				if (isDaisyChained == value)
					return;

				isDaisyChained = value;

				if (!HasCustomName)
				{
					Name = DefaultName;
				}
			}
		}


		/// <summary>
		/// Index within the memory chain of the stage box.
		/// </summary>
		public ushort IndexInChain
		{
			get
			{
				return indexInChain;
			}
			private set
			{
				indexInChain = value;
			}
		}


		protected override void Dispose(bool disposing)
		{
			try
			{
				if (disposing)
				{
					// The router card is created by this driver and is disposed with it;
					// base.Dispose still runs if that throws.
					RouterCardDriver.Dispose();
				}
			}
			finally
			{
				base.Dispose(disposing);
			}
		}


		/// <summary>
		/// Indicates if a requested address is from within the stage box block.
		/// </summary>
		bool IControllableDevice.OperatesInMemoryLocation(uint address)
		{
			// The upper bound is exclusive: with the current values, 1023 is inside the block and
			// 1024 is outside.
			return address >= BlockOffset && address < BlockOffset + BlockSize;
		}


		/// <summary>
		///     Called when the <see cref="IDeviceDriver.Environment">device environment</see> reference changes, to allow the
		///     device driver to initialise itself to the new environment.
		/// </summary>
		protected override void HandleEnvironmentChanged()
		{
			base.HandleEnvironmentChanged();

			Trace.TraceEvent(TraceEventType.Start, 0, "HandleEnvironmentChanged \"{0}\"", this);

			try
			{
				Trace.TraceEvent(TraceEventType.Information, 0, "HandleEnvironmentChanged \"{0}\" updating I/O Net Host", this);

				// Tell the router card which object to use for naming the signal sources it constructs.
				Host netHost = NetHost;
				NameStringInMemory nameInMemory = RouterCardDriver.NameInMemory;
				// The card may provide no name object, in which case naming is skipped entirely.
				if (nameInMemory != null)
				{
					nameInMemory.NameableObject = netHost;

					if (netHost != null)
					{
						// The fallback is only attached when a host exists, so a null host leaves
						// any earlier fallback in place.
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
		/// Builds a <see cref="SubHost"/> object to represent the <see cref="BulkIO"/> aspect of this device.
		/// </summary>
		/// <param name="netHost">
		///		The <see cref="Host"/> of this object.
		/// </param>
		/// <returns>A <see cref="SubHost"/> representing the bulk I/O part of this device.</returns>
		protected SubHost BuildBulkIOSubHost(Host netHost)
		{
			// Sub-host ids 1, 2 and 3 match the SubSystem values for audio, GPIO and MIDI.
			return BulkIOSubHost = new SubHost(netHost, 1, BulkIOName);
		}


		/// <summary>
		/// Builds the I/O registry for this device.
		/// </summary>
		/// <param name="netHost">
		///		The <see cref="Host"/> of this object.
		/// </param>
		protected override void BuildAndRegisterIO(Host netHost)
		{
			base.BuildAndRegisterIO(netHost);

			RegisterGpio(netHost);
			RegisterMidi(netHost);
		}


		/// <summary>
		/// Registers the GPIO stuff.
		/// </summary>
		/// <param name="netHost">The network host to which to register.</param>
		private void RegisterGpio(Host netHost)
		{
			SubHost subHost = new SubHost(netHost, 2, SubSystemNames [SubSystem.Gpio]);
			GpiIODriver gpiIODriver = RouterCardDriver.BuildGpiIO(subHost, Environment);
			AttachIO(gpiIODriver.DeviceIOCollection, true);

			gpiIODriver.RegisterRoutableIO(Environment);
		}


		/// <summary>
		/// Registers the MIDI stuff.
		/// </summary>
		/// <param name="netHost">The network host to which to register.</param>
		private void RegisterMidi(Host netHost)
		{
			SubHost subHost = new SubHost(netHost, 3, SubSystemNames [SubSystem.Midi]);
			// This requires Environment and Host to be set, and requires the environment to
			// provide IHasMidiControllers.
			MidiController midiController = Environment.Services.Get<IHasMidiControllers>().GetMidiController(Host.Id);
			MidiIODriver midiIODriver = RouterCardDriver.BuildMidiIO(subHost, Environment, midiController, IndexOnHost);
			AttachIO(midiIODriver.DeviceIOCollection, true);

			midiIODriver.RegisterRoutableIO(Environment);
		}


		public bool HandleMemoryChanged(MemoryWindow memoryWindow)
		{
			// Unsigned subtraction means an address below BlockOffset wraps to a large value,
			// which the range check then rejects.
			uint offset = memoryWindow.StartAddress - BlockOffset;

			if (offset >= BlockSize)
			{
				throw new ArgumentException("Memory window is not within range of this stage box", "memoryWindow");
			}

			// The active state is read before the card processes the change so that an
			// offline-to-online transition can be detected.
			bool wasActive = RouterCardDriver.IsActive;

			if (!RouterCardDriver.HandleMemoryChanged(memoryWindow, offset))
			{
				return false;
			}

			// Card went from off line to on line, Force a rescan.
			if (!wasActive
			    && RouterCardDriver.IsActive)
			{
				// Setting WasAutoDetected when the card comes back online forces a rescan.
				WasAutoDetected = true;
			}

			return true;
		}


		public override bool ApplySettings(int settingsIndex, object settings)
		{
			// When the I/O settings are applied, general card settings and base settings are
			// skipped; otherwise both are attempted.
			if (RouterCardDriver.TryApplyIOSettings(settingsIndex, settings))
			{
				return true;
			}

			RouterCardDriver.TryApplySettings(settingsIndex, settings);

			return base.ApplySettings(settingsIndex, settings);
		}


		public override bool GetFirmwareVersions(out VersionData[] versionDatas)
		{
			IHostsDevices host = Host;
			if (host == null)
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

			IBuildsFirmwareVersionData buildsFirmwareVersionData = environment.Services.Get<IBuildsFirmwareVersionData>();

			int hostId = host.Id;

			// The host id is zero-based while the label is one-based; for example, host 0 is shown
			// as "(MADI 1) " followed by the classification name.
			string fullControlName = $"(MADI {hostId + 1}) {Classification.Name}";

			// The router card entry always comes first; a capacity of 3 fits the router card plus
			// two I/O cards.
			var result = new List<VersionData>(3)
				     {
					     buildsFirmwareVersionData.Get041VersionData(new VersionedComponentInfo(fullControlName, RouterCardDriver.FirmwareVersion, hostId, IndexOnHost, false))
				     };

			// Card firmware versions
			result.AddRange(GetIOCardFirmwareVersions(buildsFirmwareVersionData, fullControlName));

			// ToArray runs the deferred iterator, so an unsupported card variant throws here.
			versionDatas = result.ToArray();

			Trace.TraceEvent(TraceEventType.Information, 0, "Read firmware versions {0}", versionDatas.Select(vd => $"{vd.Name}: {vd.CurrentVersion}").AsString(false, false, " "));

			return true;
		}


		private IEnumerable<VersionData> GetIOCardFirmwareVersions(IBuildsFirmwareVersionData buildsFirmwareVersionData, string controlName)
		{
			IHostsDevices host = Host;
			if (host == null)
			{
				yield break;
			}

			int hostId = host.Id;

			foreach (CardDriver ioCard in RouterCardDriver.HostedIOCards)
			{
				if (ioCard == null)
				{
					// No card in this slot
					continue;
				}

				var componentInfo = new VersionedComponentInfo(controlName, ioCard.FirmwareVersion, hostId, IndexOnHost, false);

				Variant variant = ioCard.IOCardConfiguration.Variant;
				switch (variant)
				{
					case Variant.yy24Bit44Port:
						// Only the two listed variants are accepted; any other variant throws
						// NotSupportedException.
						yield return buildsFirmwareVersionData.Get044VersionData(componentInfo, ioCard.SlotNumber);
						break;
					case Variant.yy24Bit8Port:
						yield return buildsFirmwareVersionData.Get048VersionData(componentInfo, ioCard.SlotNumber);
						break;
					default:
						throw new NotSupportedException($"I/O card variant {variant}");
				}
			}
		}


		protected sealed override void RefreshIsOnline()
		{
			// The checks go from cheapest to costliest, and the memory read only happens once the
			// host is online and the card is active.
			if (!HostIsOnline)
			{
				IsOnline = false;
				Trace.TraceEvent(TraceEventType.Information, 0, "{0} RefreshIsOnline: offline because host is offline", this);
				return;
			}

			if (!RouterCardDriver.IsActive)
			{
				IsOnline = false;
				Trace.TraceEvent(TraceEventType.Information, 0, "{0} RefreshIsOnline: offline because router card is offline", this);
				return;
			}

			// The words are read again so that the configuration of an active card is confirmed
			// against the live contents of its block.
			uint[] words = ReaderWriter.GetStampedWords(BlockOffset, BlockSize);
			if (!RouterCardDriver.ConfirmIsInMemory(words))
			{
				IsOnline = false;
				Trace.TraceEvent(TraceEventType.Information, 0, "{0} RefreshIsOnline: offline because detected router card configuration is invalid", this);
				return;
			}

			IsOnline = true;
			Trace.TraceEvent(TraceEventType.Information, 0, "{0} RefreshIsOnline: device is online", this);
		}


		/// <summary>
		/// Handles a change in the router card signal sources.
		/// </summary>
		private void HandleSignalFlowsChanged(object sender, EventArgs e)
		{
			SignalFlows = RouterCardDriver.SignalFlows;
		}


		/// <summary>
		/// On the electrical status of the card changing, refresh the online state
		/// </summary>
		private void HandleIsActiveChanged(object sender, EventArgs e)
		{
			RefreshIsOnline();
		}


		/// <summary>
		/// On the firmware versions of the card changing, report that the firmware versions changed
		/// </summary>
		private void HandleFirmwareVersionsChanged(object sender, EventArgs e)
		{
			OnFirmwareVersionsChanged();
		}


		/// <summary>
		/// Returns the default name of the stage box
		/// </summary>
		private string GetFallbackName()
		{
			return DefaultName;
		}
	}
}
