/*
 * Singleton that routes metering messages from the ConMon client to registered metering clients.
 * Start hooks the received-message event and asks for metering monitoring messages. Stop undoes
 * both and drops every client. Connecting a client registers it under its device and reserves its
 * slot range, and the first client of a device subscribes that device's metering channel;
 * disconnecting reverses these steps and unsubscribes after the last client leaves. Each incoming
 * message is matched by source device, and its tx and rx values go through the slot updater to
 * every client of that device.
 */
using SolteRen;
using SolteRen.ConMon;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.Browsing;
using PRIRORA.DanteDotNet.ConMon;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;

namespace PRIRORA.TempestDante.Metering
{
	public class MeteringServer : IServesMetering<MeteringClient>, IServesMetering, IDisposable
	{
		/// <summary>
		/// Shared updater that writes meter values into a client's slots. Both real messages and
		/// the fake-value loop use it.
		/// </summary>
		private readonly SlotUpdater slotUpdater;

		/// <summary>
		/// Has its own lock, so connecting, disconnecting and looking up clients do not take
		/// syncRoot.
		/// </summary>
		private readonly MeteringClientRegistry clientRegistry = new MeteringClientRegistry();

		/// <summary>
		/// Guards isStarted and the event hook in Start and Stop.
		/// </summary>
		private readonly object syncRoot = new object();

		private readonly SlotAllocator slotAllocator;

		/// <summary>
		/// Lazy builds the single instance on first use. The constructor is private, so Instance is
		/// the only way to reach the server.
		/// </summary>
		private static readonly Lazy<MeteringServer> instance = new Lazy<MeteringServer>(() => new MeteringServer());

		private static readonly SeverityTraceSource traceSource = MeteringTrace.Source;

		private bool isStarted;

		/// <summary>
		/// Set whenever the set of clients changes. The fake-value loop reads it to decide when to
		/// reload its client array. Nothing in this class clears it, so after the first change the
		/// loop reloads on every pass.
		/// </summary>
		private bool clientsChanged;

		/// <summary>
		/// The fake-value thread sets this to true. The FAKE toggle sets it to false, and the loop
		/// ends after its current pass.
		/// </summary>
		private bool generatingFakeValues;

		public static MeteringServer Instance
		{
			get
			{
				return MeteringServer.instance.Value;
			}
		}

		public bool IsStarted
		{
			get
			{
				bool flag;
				lock (syncRoot)
				{
					flag = isStarted;
				}
				return flag;
			}
		}

		/// <summary>
		/// The FAKE diagnostic command is registered as soon as Instance is first read, even before
		/// Start.
		/// </summary>
		private MeteringServer()
		{
			slotUpdater = SlotUpdater.Instance;
			slotAllocator = new SlotAllocator();
			RegisterDiagnosticCommands();
		}

		/// <summary>
		/// Callers check the result for null and skip the subscribe or unsubscribe call when a name
		/// cannot be resolved.
		/// </summary>
		private static string ResolveDeviceName(DeviceId deviceId)
		{
			return DeviceExtensions.ResolveIdToName(deviceId);
		}

		private void RequestMonitoringMessages()
		{
			// Requests metering messages on TX channels. CancelMonitoringMessages sends the same
			// request with false.
			DanteAPI.ConMonClient.ChannelRegistrar.RequestReceiveMonitoringMessages(new MonitoringMessageRequest(ChannelType.Metering, ChannelDirection.TX, true));
		}

		private void CancelMonitoringMessages()
		{
			DanteAPI.ConMonClient.ChannelRegistrar.RequestReceiveMonitoringMessages(new MonitoringMessageRequest(ChannelType.Metering, ChannelDirection.TX, false));
		}

		private void SubscribeDevice(string deviceName)
		{
			DanteAPI.ConMonClient.DeviceChannelSubscriber.Subscribe(new SubscriptionRequest(ChannelType.Metering, deviceName));
		}

		private void UnsubscribeDevice(string deviceName)
		{
			DanteAPI.ConMonClient.DeviceChannelSubscriber.Unsubscribe(new SubscriptionRequest(ChannelType.Metering, deviceName));
		}

		/// <summary>
		/// Throws if the server is already started. The handler is attached before monitoring is
		/// requested, so it is already in place when messages begin to arrive.
		/// </summary>
		public void Start()
		{
			MeteringServer.traceSource.TraceEvent(TraceEventType.Information, 0, "MeteringServer.Start({0}).", new object[] { DanteAPI.ConMonClient });
			lock (syncRoot)
			{
				// IsStarted locks syncRoot again. Monitor locks are reentrant on the same thread,
				// so this call does not block.
				if (IsStarted)
				{
					throw new InvalidOperationException("MeteringServer has already been started.");
				}
				DanteAPI.ConMonClient.ReceivedMeteringMessage += new EventHandler<MeteringMessageEventArgs>(OnReceivedMeteringMessage);
				RequestMonitoringMessages();
				isStarted = true;
			}
			MeteringServer.traceSource.TraceEvent(TraceEventType.Information, 0, "MeteringServer.Start: metering server has been started.");
		}

		/// <summary>
		/// Stop does not check isStarted, so it runs every step even if the server was never
		/// started. A new delegate for the same method and target compares equal to the one added
		/// in Start, so the removal matches that handler.
		/// </summary>
		public void Stop()
		{
			MeteringServer.traceSource.TraceEvent(TraceEventType.Information, 0, "MeteringServer.Stop.");
			lock (syncRoot)
			{
				DanteAPI.ConMonClient.ReceivedMeteringMessage -= new EventHandler<MeteringMessageEventArgs>(OnReceivedMeteringMessage);
				CancelMonitoringMessages();
				DropAllClients();
				isStarted = false;
			}
			MeteringServer.traceSource.TraceEvent(TraceEventType.Information, 0, "MeteringServer.Stop: metering server has been stopped.");
		}

		/// <summary>
		/// Messages from devices that have no registered client are ignored. The values are decoded
		/// once, and the same arrays are passed to each client of that device.
		/// </summary>
		private void HandleMeteringMessage(MeteringRxMessage message)
		{
			MeteringClient[] meteringClients = clientRegistry.GetClients(message.Head.SourceDeviceId);
			if (meteringClients == null)
			{
				return;
			}
			MeterValue[] txMeterValues = message.GetTxMeterValues();
			MeterValue[] rxMeterValues = message.GetRxMeterValues();
			foreach (MeteringClient meteringClient in meteringClients)
			{
				slotUpdater.UpdateMeters(meteringClient, txMeterValues, rxMeterValues);
			}
		}

		/// <summary>
		/// Returns false if the client is already registered or its slot range cannot be allocated.
		/// This method does not check IsStarted.
		/// </summary>
		public bool ConnectClient(MeteringClient meteringClient)
		{
			MeteringServer.traceSource.TraceEvent(TraceEventType.Information, 0, "MeteringServer.ConnectClient({0})", new object[] { meteringClient });
			if (!clientRegistry.TryAddClient(meteringClient, out bool isFirstForDevice))
			{
				return false;
			}
			if (!slotAllocator.Allocate(meteringClient.SlotRange))
			{
				// Undoes the registration so the registry and the allocator agree when allocation
				// fails.
				clientRegistry.TryRemoveClient(meteringClient, out bool wasLastForDevice);
				return false;
			}
			clientsChanged = true;
			// Only the first client of a device subscribes it. Later clients share that
			// subscription.
			if (isFirstForDevice)
			{
				string deviceName = MeteringServer.ResolveDeviceName(meteringClient.DeviceId);
				if (deviceName != null)
				{
					SubscribeDevice(deviceName);
				}
			}
			return true;
		}

		/// <summary>
		/// An unknown client is ignored and is not notified. Otherwise its slot range is freed, the
		/// device is unsubscribed once its last client leaves, and the client is notified last.
		/// </summary>
		public void DisconnectClient(MeteringClient client)
		{
			MeteringServer.traceSource.TraceEvent(TraceEventType.Information, 0, "MeteringServer.DisconnectClient({0})", new object[] { client });
			if (!clientRegistry.TryRemoveClient(client, out bool wasLastForDevice))
			{
				return;
			}
			clientsChanged = true;
			slotAllocator.Release(client.SlotRange);
			if (wasLastForDevice)
			{
				string deviceName = MeteringServer.ResolveDeviceName(client.DeviceId);
				if (deviceName != null)
				{
					UnsubscribeDevice(deviceName);
				}
			}
			client.HandleDroppedFromServer();
		}

		/// <summary>
		/// Drops every client of one device at once. Returns without doing anything if the device
		/// has no registered clients.
		/// </summary>
		public void RemoveDevice(DeviceId deviceId)
		{
			MeteringServer.traceSource.TraceEvent(TraceEventType.Information, 0, "MeteringServer.RemoveDevice({0})", new object[] { deviceId });
			MeteringClient[] meteringClientArray = clientRegistry.RemoveDevice(deviceId);
			if (meteringClientArray == null)
			{
				return;
			}
			clientsChanged = true;
			// If the name cannot be resolved, only the unsubscribe is skipped; the clients' slots
			// are still released and they are still notified.
			string deviceName = MeteringServer.ResolveDeviceName(deviceId);
			if (deviceName != null)
			{
				UnsubscribeDevice(deviceName);
			}
			for (int i = 0; i < meteringClientArray.Length; i++)
			{
				MeteringClient meteringClient = meteringClientArray[i];
				slotAllocator.Release(meteringClient.SlotRange);
				meteringClient.HandleDroppedFromServer();
			}
		}

		/// <summary>
		/// The allocator is cleared as a whole instead of once per client. Then each device is
		/// unsubscribed, and after that every client is notified.
		/// </summary>
		private void DropAllClients()
		{
			MeteringServer.traceSource.TraceEvent(TraceEventType.Information, 0, "MeteringServer.DropAllClients");
			slotAllocator.Clear();
			MeteringClient[] meteringClientArray = clientRegistry.RemoveAllClients();
			clientsChanged = true;
			// Distinct ensures that a device with several clients is unsubscribed once. Names that
			// resolve to null are filtered out.
			foreach (string str in (from deviceId in meteringClientArray.Select<MeteringClient, DeviceId>((MeteringClient v) => v.DeviceId).Distinct<DeviceId>()
			select MeteringServer.ResolveDeviceName(deviceId)).WhereNotNull<string>())
			{
				UnsubscribeDevice(str);
			}
			for (int i = 0; i < meteringClientArray.Length; i++)
			{
				meteringClientArray[i].HandleDroppedFromServer();
			}
		}

		/// <summary>
		/// Events that carry no message are skipped.
		/// </summary>
		private void OnReceivedMeteringMessage(object sender, MeteringMessageEventArgs e)
		{
			MeteringRxMessage meteringMessage = e.MeteringMessage;
			if (meteringMessage != null)
			{
				HandleMeteringMessage(meteringMessage);
			}
		}

		/// <summary>
		/// Disposing only stops the server. The singleton stays reachable through Instance and can
		/// be started again.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
		}

		private void Dispose(bool disposing)
		{
			if (!disposing)
			{
				return;
			}
			Stop();
		}

		/// <summary>
		/// Adds a "DanteMeteringServer" level with a FAKE toggle command to the shared command
		/// interpreter.
		/// </summary>
		private void RegisterDiagnosticCommands()
		{
			CmdLevel cmdLevel = new CmdLevel("DanteMeteringServer", "Dante Metering Server diagnostics");
			cmdLevel.AddCmd(new Cmd("FAKE", "Generate fake meter values (toggle)", new CmdDelegate(ToggleFakeMeterValues)));
			Singleton<Interp>.Instance.AddCmd(cmdLevel);
		}

		/// <summary>
		/// If the loop is not running, starts a background thread, and that thread sets the flag
		/// itself. Otherwise clears the flag so the running loop stops.
		/// </summary>
		private void ToggleFakeMeterValues()
		{
			if (!generatingFakeValues)
			{
				Thread thread = new Thread(new ThreadStart(GenerateFakeMeterValues))
				{
					Name = "Fake Dante Meter Values",
					IsBackground = true
				};
				ThreadManager.Add(thread);
				thread.Start();
				return;
			}
			generatingFakeValues = false;
		}

		private void GenerateFakeMeterValues()
		{
			ThreadManager.Add((string)null);
			generatingFakeValues = true;
			Random random = new Random();
			MeteringClient[] clients = null;
			// Each pass writes random values to every client and then sleeps 40 ms, which gives
			// about 25 updates per second.
			while (generatingFakeValues)
			{
				// The clients are reloaded on the first pass, while the registry is empty
				// (GetAllClients returns null then), or after clientsChanged is set.
				if (clients == null || clientsChanged)
				{
					clients = clientRegistry.GetAllClients();
				}
				if (clients != null)
				{
					for (int i = 0; i < clients.Length; i++)
					{
						MeteringClient meteringClient = clients[i];
						uint txOffset = meteringClient.ChannelRanges.TxChannels.StartingOffset;
						// A channel range with no explicit count falls back to the client's slot
						// range count.
						uint txCount = (uint)(meteringClient.ChannelRanges.TxChannels.Count.HasValue ? meteringClient.ChannelRanges.TxChannels.Count.Value : meteringClient.SlotRange.Count);
						uint rxOffset = meteringClient.ChannelRanges.RxChannels.StartingOffset;
						uint rxCount = (uint)(meteringClient.ChannelRanges.RxChannels.Count.HasValue ? meteringClient.ChannelRanges.RxChannels.Count.Value : meteringClient.SlotRange.Count);
						// Each array is sized offset plus count, so the values sit at their
						// channel positions and the entries below the offset keep their default.
						// For example, a tx offset of 4 and a count of 8 give a 12-element array
						// filled at indexes 4 to 11.
						uint txLength = txOffset + txCount;
						uint rxLength = rxOffset + rxCount;
						MeterValue[] txValues = new MeterValue[txLength];
						MeterValue[] rxValues = new MeterValue[rxLength];
						// One index covers tx and then rx. With txCount 8 and rxCount 4, j = 0..7
						// fills tx and j = 8..11 fills rx at rxOffset + 0..3.
						for (int j = 0; (long)j < (long)txCount + (long)rxCount; j++)
						{
							// NextDouble is in [0, 1), so each value falls from -20 up to, but not
							// including, 0.
							MeterValue meterValue = new MeterValue((float)random.NextDouble() * 20f - 20f, false);
							if ((long)j < (long)txCount)
							{
								txValues[txOffset + j] = meterValue;
							}
							else
							{
								rxValues[rxOffset + ((long)j - (long)txCount)] = meterValue;
							}
						}
						slotUpdater.UpdateMeters(meteringClient, txValues, rxValues);
					}
				}
				Thread.Sleep(40);
			}
		}
	}
}
