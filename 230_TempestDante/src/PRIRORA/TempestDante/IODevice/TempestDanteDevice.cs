/*
 * Builds the Dante I/O device client pieces: abstract contract bases, a metering client, the
 * shared MEF-exported environment, and generic input and output channel types. The contract bases
 * implement their interfaces explicitly with fixed results, either throwing NotSupportedException
 * or returning false. MeteredComponentsClient listens to its own slot range and to the metered
 * components, and on either change writes the current slot numbers into the components' meter slot
 * parameters. IODeviceEnvironment passes each new ConMon client to every imported deployment and
 * raises ClientReady once a non-null client exists. The channel types are created in bulk,
 * numbered from 1, either from a count or from a device's routing channel list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using SolteRen;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using ConMon = PRIRORA.DanteDotNet.ConMon;
using Routing = PRIRORA.DanteDotNet.Routing;

namespace PRIRORA.TempestDante.IODevice
{
	/// <summary>
	/// Calls through IProvidesAudioChannelDrivers get NotSupportedException, and subclasses only
	/// have to supply Dispose.
	/// </summary>
	internal abstract class ProvidesAudioChannelDriversContract : IProvidesAudioChannelDrivers, IDisposable
	{
		protected ProvidesAudioChannelDriversContract()
		{
		}

		IEnumerable<DanteDeviceIO> IProvidesAudioChannelDrivers.AllChannels
		{
			get
			{
				throw new NotSupportedException();
			}
		}

		IEnumerable<DanteDeviceIO> IProvidesAudioChannelDrivers.RoutingMappedChannels
		{
			get
			{
				throw new NotSupportedException();
			}
		}

		public abstract void Dispose();
	}

	internal abstract class ProvidesGroupingIdsContract : IProvidesGroupingIds
	{
		protected ProvidesGroupingIdsContract()
		{
		}

		SolraLor.Groups.GroupingID IProvidesGroupingIds.GetGroupingId(DeviceOrigin origin)
		{
			throw new NotSupportedException();
		}
	}

	internal abstract class ChecksDetectedDevicesContract : IChecksDetectedDevices
	{
		protected ChecksDetectedDevicesContract()
		{
		}

		/// <summary>
		/// Every device is rejected, whatever is passed in.
		/// </summary>
		bool IChecksDetectedDevices.CheckDevice(DanteDeviceDriver device)
		{
			return false;
		}
	}

	internal abstract class HostsDanteDeviceIOContract : IHostsDanteDeviceIO
	{
		protected HostsDanteDeviceIOContract()
		{
		}

		IEnumerable<DanteDeviceIO> IHostsDanteDeviceIO.DanteDeviceIO
		{
			get
			{
				throw new NotSupportedException();
			}
		}
	}

	internal class MeteredComponentsClient : TempestDante.Metering.MeteringClient
	{
		private readonly IProvidesMeteredComponents meteredComponents;

		private readonly TempestDante.Metering.SlotRange slotRange;

		/// <summary>
		/// The slot range is sized once, from the number of components counted here, including any
		/// whose MeterSlotParameter is null; nothing in this class resizes it later.
		/// </summary>
		public MeteredComponentsClient(IProvidesMeteredComponents meteredComponents, DeviceId deviceId, DanteChannelRanges channelRanges) : base(deviceId, channelRanges)
		{
			this.meteredComponents = meteredComponents;
			// HandleDroppedFromServer removes this subscription and the NumbersChanged one, so no
			// slot assignment happens after the client is dropped.
			this.meteredComponents.MeteredComponentsUpdated += HandleMeteredComponentsUpdated;
			var num = meteredComponents.MeteredComponents.Count();
			this.slotRange = new TempestDante.Metering.SlotRange((uint)num);
			this.slotRange.NumbersChanged += HandleNumbersChanged;
		}

		public override TempestDante.Metering.SlotRange SlotRange
		{
			get
			{
				return slotRange;
			}
		}

		protected override void HandleDroppedFromServer()
		{
			base.HandleDroppedFromServer();
			slotRange.NumbersChanged -= HandleNumbersChanged;
			meteredComponents.MeteredComponentsUpdated -= HandleMeteredComponentsUpdated;
		}

		/// <summary>
		/// Zip pairs the i-th non-null meter slot parameter with the i-th slot number and stops at
		/// the shorter sequence. For example, three parameters and two numbers set only the first
		/// two parameters and leave the third unchanged.
		/// </summary>
		private void AssignSlotNumbers(IEnumerable<int> slotNumbers)
		{
			var slotParameters = meteredComponents.MeteredComponents.Select((component) => component.MeterSlotParameter).WhereNotNull();
			var assignments = slotParameters.Zip(slotNumbers, (signalLevelParameter, slotNumber) => new { signalLevelParameter, slotNumber });
			foreach (var assignment in assignments)
			{
				assignment.signalLevelParameter.RequestSet(assignment.slotNumber);
			}
		}

		private void HandleNumbersChanged(object sender, EventArgs e)
		{
			AssignSlotNumbers(this.slotRange.Numbers);
		}

		/// <summary>
		/// A change to the component list reassigns every current slot number from the start, not
		/// just the numbers for new components.
		/// </summary>
		private void HandleMeteredComponentsUpdated(object sender, EventArgs e)
		{
			AssignSlotNumbers(this.slotRange.Numbers);
		}
	}

	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export(typeof(TempestDanteEnvironment))]
	[Export(typeof(ConMon.IProvidesPrimaryClient))]
	internal sealed class IODeviceEnvironment : TempestDanteEnvironment, ConMon.IProvidesPrimaryClient
	{
		[ImportingConstructor]
		private IODeviceEnvironment(SolraLor.NetManager netManager, Metering.MeteringServer meteringServer,
			[Import(AllowDefault = true)] ISpecifiesEnvironmentConfiguration configuration): base(meteringServer)
		{
			this.configuration = configuration;
		}

		/// <summary>
		/// Only nodes whose device reports Dante as enabled pass this filter.
		/// </summary>
		private readonly NodeFilterSpecification nodeFilters = new NodeFilterSpecification(new NodeFilter((node) => node.Device.IsDanteEnabled));

		public override string Name
		{
			get { return "Tempest Dante I/O device client"; }
		}

		/// <summary>
		/// The configuration is optional (AllowDefault), so it may be null, in which case the base
		/// class decides. A configuration can only turn metering off; it never turns on metering
		/// that the base has disabled.
		/// </summary>
		public override bool MeteringIsEnabled
		{
			get
			{
				if (configuration != null)
				{
					if (!configuration.MeteringIsEnabled)
					{
						return false;
					}
				}
				return base.MeteringIsEnabled;
			}
		}

		private readonly ISpecifiesEnvironmentConfiguration configuration;
		[Import] private DeploymentAttributeConditionInfo networkActivityHandler;
		[ImportMany] private IEnumerable<ImageConditionInfo> clientDeployments;

		public override NodeFilterSpecification NodeFilters
		{
			get { return nodeFilters; }
		}

		protected override IHandlesNetworkActivity NetworkActivityHandler
		{
			get { return networkActivityHandler; }
		}

		/// <summary>
		/// Every deployment is handed the current client, even when it is null. ClientReady is
		/// raised only for a non-null client.
		/// </summary>
		protected override void HandleConMonClientChanged()
		{
			base.HandleConMonClientChanged();
			foreach (var deployment in clientDeployments)
			{
				deployment.AddDeployment(ConMonClient);
			}

			if (ConMonClient != null)
			{
				OnClientReady();
			}
		}

		ConMon.Client ConMon.IProvidesPrimaryClient.Client
		{
			get { return ConMonClient; }
		}

		public event EventHandler ClientReady;

		private void OnClientReady()
		{
			// The local copy means a handler unsubscribing between the null check and the call
			// cannot cause a null invocation.
			var clientReady = ClientReady;
			if (clientReady != null)
			{
				clientReady(this, EventArgs.Empty);
			}
		}
	}

	internal sealed class GenericDanteDeviceInput : DanteDeviceIO
	{
		private static readonly SeverityTraceSource trace =
			new SeverityTraceSource("TempestDante.IODevice.GenericDanteDeviceInput");

		public static GenericDanteDeviceInput[] CreateChannels(SolraLor.Domains.Slot slot,
			int channelCount)
		{
			// Channel numbers are 1-based: a count of 3 gives channels 1, 2 and 3, and a count of
			// 0 gives an empty array.
			return Enumerable.Range(1, channelCount).Select((number) => new GenericDanteDeviceInput(slot, number)).ToArray();
		}

		public static GenericDanteDeviceInput[] CreateChannels(SolraLor.Domains.Slot slot,
			Routing.DeviceRxChannels rxChannels)
		{
			// Each channel is numbered from its position plus one, so the first routing channel
			// becomes channel 1.
			return rxChannels.AllChannels.Select((channel, index) => new GenericDanteDeviceInput(slot, index + 1, channel)).ToArray();
		}

		/// <summary>
		/// The count-based factory leaves routingChannel null, so those inputs have no routing
		/// channel.
		/// </summary>
		private GenericDanteDeviceInput(SolraLor.Domains.Slot slot, int number,
			Routing.RxChannel routingChannel = null)
			: base(
				new Construction.DeviceIODomainsBuilder(slot, number, 1, IoStyle.Input, SolraLor.Signals.Audio))
		{
			RoutingChannel = routingChannel;
		}

		public override SeverityTraceSource Trace
		{
			get { return trace; }
		}
	}

	internal sealed class GenericDanteDeviceOutput : DanteDeviceIO, ITransmittedChannel
	{
		private static readonly SeverityTraceSource trace =
			new SeverityTraceSource("TempestDante.IODevice.GenericDanteDeviceOutput");

		public static GenericDanteDeviceOutput[] CreateChannels(SolraLor.Domains.Slot slot,
			int channelCount)
		{
			return Enumerable.Range(1, channelCount).Select((number) => new GenericDanteDeviceOutput(slot, number)).ToArray();
		}

		public static GenericDanteDeviceOutput[] CreateChannels(SolraLor.Domains.Slot slot,
			Routing.DeviceTxChannels txChannels)
		{
			return txChannels.AllChannels.Select((channel, index) => new GenericDanteDeviceOutput(slot, index + 1, channel)).ToArray();
		}

		private GenericDanteDeviceOutput(SolraLor.Domains.Slot slot, int number,
			Routing.TxChannel routingChannel = null)
			: base(new Construction.DeviceIODomainsBuilder(slot, number, 1, IoStyle.Output,
				SolraLor.Signals.Audio))
		{
			RoutingChannel = routingChannel;
		}

		public override SeverityTraceSource Trace
		{
			get { return trace; }
		}

		public SolteRen.Browsing.Channel BrowsingChannel
		{
			get { return browsingChannel; }
			// Setting the channel regenerates the name at once, and RefreshName regenerates it
			// again from the same stored channel.
			set
			{
				browsingChannel = value;
				RefreshName();
			}
		}

		private SolteRen.Browsing.Channel browsingChannel;

		public void RefreshName()
		{
			GenerateNameFromChannel(browsingChannel);
		}
	}
}
