using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Management;
using System.Threading;
using FTD2XX_NET;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace SyncCard
{
	/// <summary>
	/// responsible for scanning the USB ports and opening FTDI connections chips that represent
	/// supported VirtualSyncCard hardware. It listens for events indicating that hardware was
	/// connected and disconnected from the USB ports and will open new connection instances
	/// for newly connected cards and close connection instances of recently disconnected cards.
	/// </summary>
	public class MemoryLoaderRegistryTree
	{
		/// <summary>
		/// Only FTDI devices reporting exactly this description are treated as sync cards, both
		/// when discovering and when deciding which cards are still plugged in.
		/// </summary>
		const string SyncCardDescription = "FT245R USB FIFO";
		static readonly SeverityTraceSource discoveryTrace = new SeverityTraceSource("SyncCard.Discovery", true);

		/// <summary>
		/// Lazy creates the single instance on first access to LoadWindow, and the default Lazy
		/// mode makes that creation thread-safe.
		/// </summary>
		static readonly Lazy<MemoryLoaderRegistryTree> lazyInstance = new Lazy<MemoryLoaderRegistryTree>(CreateInstance);
		public static MemoryLoaderRegistryTree LoadWindow { get { return lazyInstance.Value; } }
		/// <summary>
		/// Discovery runs only on a console setup, real or pretended, and only when the FTDI driver
		/// DLL is present.
		/// </summary>
		public static bool QuoteSymbol { get { return (ProcessUtil.IsOnAConsole || ProcessUtil.PretendOnAConsole) && ControlManagerRegistryTree.TestStream; } }

		readonly object discoveryLock = new object();
		readonly EventWaitHandle wakeUpEvent = new AutoResetEvent(false);
		bool deviceArrived;
		bool keepDiscoveryAlive;
		bool discoveryThreadRunning;
		readonly object discoveryThreadLock = new object();

		private MemoryLoaderRegistryTree()
		{
		}

		/// <summary>
		/// force existence of VirtualSyncCard, does not require an FTDI driver or a card reader
		/// </summary>
		public bool RebuildImage()
		{
			if (!ProcessUtil.IsOnAConsole && !ProcessUtil.PretendOnAConsole) {
				if (Options.Options.HasSyncCard) {
					discoveryTrace.TraceEvent(TraceEventType.Information, 0,
							"Discovery forcing existence of one instance of VirtualSyncCard for non-console environment");
					CreateVirtualSyncCard();
				}

				return true;
			}

			if (!ControlManagerRegistryTree.TestStream) {
				discoveryTrace.TraceEvent(TraceEventType.Warning, 0, "Discovery can not start because the FTDI driver is not installed");
				return false;
			}

			if (!QuoteSymbol)
				return false;

			// Discovery must be running before USB events are hooked, because an arrival event
			// only sets a flag and wakes the discovery thread.
			StartDiscovery();

			Singleton<PartitionListStubLoader>.Instance.DisposeDriveAndTestStream(HandleUsbEvent);

			return true;
		}

		public void ResolveDockingPane()
		{
			if (!QuoteSymbol)
				return;
			SplitStub(false);
		}

		public void CheckMenuItem()
		{
			if (!QuoteSymbol)
				return;
			StartDiscovery();
		}

		public bool HideMethod()
		{
			if (!QuoteSymbol)
				return false;
			SplitStub(true);
			return true;
		}

		internal void ExtractBuilder()
		{
			// Setting the flag before signalling makes the woken discovery loop restart its run of
			// short waits.
			deviceArrived = true;
			wakeUpEvent.Set();
		}


		void OnDeviceRemoved()
		{
			SplitStub();
		}

		void StartDiscovery()
		{
			// The running flag is set here, under the lock, so a second discovery thread cannot
			// start while one is already looping; a pending stop of that thread is cancelled.
			lock (discoveryThreadLock) {
				keepDiscoveryAlive = true;
				if (discoveryThreadRunning)
					return;
				discoveryThreadRunning = true;
				var thread = new Thread(DiscoveryThreadCallback)
				{
					IsBackground = true,
					Name = "Sync Card Manager Discovery Thread"
				};
				thread.Start();
				StoreEventArgsStubLoader.QuoteOptions(thread);
			}
		}

		bool KeepDiscovering()
		{
			lock (discoveryThreadLock) {
				if (!keepDiscoveryAlive)
					discoveryThreadRunning = false;
				return keepDiscoveryAlive;
			}
		}

		private void StopDiscovery()
		{
			keepDiscoveryAlive = false;
			wakeUpEvent.Set();
			// This polls until the discovery thread clears its running flag, so the caller returns
			// only after the loop has exited or discovery has been started again.
			while (discoveryThreadRunning && !keepDiscoveryAlive) {
				Thread.Sleep(100);
			}
		}

		// DiscoveryThreadCallback repeatedly calls DiscoverCards while discovery is kept alive.
		// After a device arrival it waits only a short time for a few rounds, then falls back
		// to the long wait.  When discovery is stopping it notes that the discovery thread
		// has exited.

		void DiscoveryThreadCallback()
		{
			StoreEventArgsStubLoader.QuoteOptions();
			PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Information, 0, "Sync card discovery thread starts.");

			// This counts the short waits used since the last arrival; after 5 short waits of 5 s
			// the loop polls every 30 s.
			int shortInterval = 0;
			while (KeepDiscovering()) {
				if (deviceArrived) {
					// we have been awakened by device connection event.
					deviceArrived = false;
					shortInterval = 0;
				}

				const int longInterval = 30000;
				const int shortIntervalMax = 5;
				const int shortTime = 5000;

				// Right after an arrival the loop scans about every 5 s for 25 s, giving a card
				// time to enumerate, then falls back to 30 s polls.
				if (shortInterval < shortIntervalMax) {
					++shortInterval;
					wakeUpEvent.WaitOne(shortTime);
				} else {
					wakeUpEvent.WaitOne(longInterval);
				}

				// A stop request also sets the event, so this check avoids one last scan after the
				// wake-up.
				if (keepDiscoveryAlive)
					DiscoverCards();
			}

			PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Information, 0, "Sync card discovery thread exits.");
		}

		/// <summary>
		/// DiscoverCards gets a list of all FTDI device information nodes and tries each of them
		/// as a possible sync card.  This function will exit once attempts to make connections to all
		/// possible devices have been tried.
		/// </summary>

		void DiscoverCards()
		{
			// ReSharper disable once TooWideLocalVariableScope
			FTDI.FT_DEVICE_INFO_NODE[] deviceInfoList;

			var gotLock = false;
			try {
				// Discovery and closing share this lock, so cards are never opened and closed at
				// the same moment.
				Monitor.Enter(discoveryLock, ref gotLock);

				deviceInfoList = new FTDI().DetachBookmark(discoveryTrace);
				if (deviceInfoList == null) {
					discoveryTrace.TraceEvent(TraceEventType.Information, 0, "DiscoverCards: no FTDI devices");
					return;
				}

				foreach (FTDI.FT_DEVICE_INFO_NODE deviceInfo in deviceInfoList)
					TryDiscoverCard(deviceInfo);
			} catch (Exception e) {
				discoveryTrace.TraceEvent(TraceEventType.Error, 0, "DiscoverCards: Exception: " + e.Message);
			} finally {
				if (gotLock)
					Monitor.Exit(discoveryLock);
			}
		}

		/// <summary>
		/// TryDiscoverCard is a function that is called on every FTDI device to verify if it is a
		/// VirtualSyncCard.  If it is, it opens a connection to it, starts the card and attaches
		/// the connection to a card object.
		/// </summary>
		/// <param name="deviceInfo">
		/// parameter which contains the information with which to determine if a FTDI device is a VirtualSyncCard
		/// </param>
		static void TryDiscoverCard(FTDI.FT_DEVICE_INFO_NODE deviceInfo)
		{
			var matcher = new SerialNumberMatcher();

			bool valid = false;
			// When the options report no sync card, every device is rejected.
			if (Options.Options.HasSyncCard)
				valid = deviceInfo.Description == SyncCardDescription;
			if (!valid) {
				discoveryTrace.TraceEvent(TraceEventType.Verbose, 0, "TryDiscoverCard: \"{0}\" not valid", deviceInfo.Description);
				return;
			}

			matcher.serialNumber = deviceInfo.SerialNumber;

			// A card already in the registry with the same serial is skipped, so each connected
			// device is opened only once.
			bool alreadydiscovered = ConditionTreeRegistryTree.LoadControl.NavigateSolution
					.Any(matcher.Matches);
			if (alreadydiscovered) {
				discoveryTrace.TraceEvent(TraceEventType.Verbose, 0, "TryDiscoverCard: {0} already discovered and online", matcher.serialNumber);
				return;
			}

			if (deviceInfo.Description != SyncCardDescription)
				return;

			discoveryTrace.TraceEvent(TraceEventType.Information, 0, "TryDiscoverCard: New Sync Card found");

			var ftdi = OpenNewSyncCardConnection(matcher.serialNumber);
			if (ftdi == null) {
				discoveryTrace.TraceEvent(TraceEventType.Information, 0, "TryDiscoverCard: Failed to open FTDI connection to {0}", matcher.serialNumber);
				return;
			}

			discoveryTrace.TraceEvent(TraceEventType.Information, 0, "TryDiscoverCard: Opened FTDI connection to {0}", matcher.serialNumber);

			if (!DockingPaneConverterRegistryTree.TestSymbolAndTestStream(ftdi)) {
				discoveryTrace.TraceEvent(TraceEventType.Error, 0, "TryDiscoverCard: Failed to start Sync Card {0}", matcher.serialNumber);
				// A connection that fails to start is released here so the device stays free for
				// the next scan.
				ftdi.RebuildImage();
				return;
			}

			discoveryTrace.TraceEvent(TraceEventType.Information, 0, "TryDiscoverCard: Sync card {0} started", matcher.serialNumber);
			PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Information, 0, "TryDiscoverCard: Sync card {0} started", matcher.serialNumber);

			// An existing registry entry for this serial is reused, which lets a card that was
			// re-plugged keep its object; a new card object is created only when none exists.
			var card = ConditionTreeRegistryTree.LoadControl.SortForm(matcher.serialNumber) as DockingPaneConverterRegistryTree
					?? CreateSyncCard(matcher.serialNumber);
			// CreateSyncCard returns null when registration fails; the card is then released again.
			if (card == null) {
				discoveryTrace.TraceEvent(TraceEventType.Error, 0, "TryDiscoverCard: Failed to register Sync Card {0}", matcher.serialNumber);
				ftdi.RebuildImage();
				return;
			}
			card.NavigatePaneAndTestStream(ftdi, deviceInfo.Description);
		}

		static DockingPaneConverterRegistryTree CreateSyncCard(string serialNumber)
		{
			var t = new CommandTypeRegistryTree(serialNumber);
			// If the registry refuses the new card, null is returned.
			if (!ConditionTreeRegistryTree.LoadControl.SplitStore(t))
				return null;

			return t;
		}

		static void CreateVirtualSyncCard()
		{
			var t = new ConditionQueueRegistryTree();
			ConditionTreeRegistryTree.LoadControl.SplitStore(t);
		}

		/// <summary>
		/// OpenNewSyncCardConnection makes a new connection to a FTDI device
		/// </summary>
		/// <param name="serialNumber">the FTDI serial number of the FTDI device</param>
		/// <returns>the FTDI object opened or null if it failed</returns>
		static TextFileResolverRegistryTree OpenNewSyncCardConnection(string serialNumber)
		{
			discoveryTrace.TraceEvent(TraceEventType.Information, 0, "OpenNewSyncCardConnection " + serialNumber);
			var ftdi = new TextFileResolverRegistryTree(serialNumber);
			if (!ftdi.QuoteSymbol()) {
				ftdi.RebuildImage();
				discoveryTrace.TraceEvent(TraceEventType.Error, 0, "OpenNewSyncCardConnection: Failed to open new connection " + serialNumber);
				return null;
			}

			// The one-second pause comes after opening and before ProcessNetwork is called on the
			// connection.
			Thread.Sleep(1000);
			ftdi.ProcessNetwork();
			return ftdi;
		}


		internal void SplitStub(bool previewMode = false)
		{
			// Closing runs on its own thread so a USB event handler or UI caller is not blocked by
			// waiting for the lock or for discovery to stop.
			var thread = new Thread(CloseThreadCallback)
			{
				IsBackground = true,
				Name = "Sync Card Manager Close Thread Callback"
			};
			StoreEventArgsStubLoader.QuoteOptions(thread);
			thread.Start(previewMode);
		}

		void CloseThreadCallback(object state)
		{
			StoreEventArgsStubLoader.QuoteOptions();
			var previewMode = (bool) state;
			// If the close is prompted by a preview generation, then wait until
			// the Discovery process is finished
			if (previewMode)
				StopDiscovery();
			CloseCards(previewMode);
		}

		void CloseCards(bool previewMode)
		{
			FTDI.FT_DEVICE_INFO_NODE[] deviceInfoList;

			var gotLock = false;
			try {
				Monitor.Enter(discoveryLock, ref gotLock);

				IEnumerable<MethodManagerRegistryTree> closeList;

				deviceInfoList = new FTDI().DetachBookmark(discoveryTrace);
				// When no FTDI devices can be listed, every registered card is treated as
				// unplugged unless this is a preview close.
				if (deviceInfoList == null) {
					if (!previewMode) {
						foreach (var card in ConditionTreeRegistryTree.LoadControl.NavigateSolution)
							card.FindMenuAndTestStream();
					}

					return;
				}

				var filter = new DisconnectedCardFilter
				{
					connectedDevices = deviceInfoList.Where(IsSyncCardDevice).ToArray()
				};

				// A preview close acts on cards whose devices are still connected, while a normal
				// close acts only on cards whose serials no longer appear.
				if (previewMode)
					closeList = ProcessEventArgsStubLoader.TestStream(filter.connectedDevices.Select(GetSerialNumber).Select(FindCardBySerialNumber));
				else
					closeList = ConditionTreeRegistryTree.LoadControl.NavigateSolution.Where(filter.IsDisconnected).ToArray();

				foreach (var card in closeList)
					card.FindMenuAndTestStream();
			} catch (Exception e) {
				discoveryTrace.TraceEvent(TraceEventType.Error, 0, "ERROR: CloseCards: Exception: " + e);
			} finally {
				if (gotLock)
					Monitor.Exit(discoveryLock);
			}
		}

		void HandleUsbEvent(object sender, EventArrivedEventArgs e)
		{
			if (!QuoteSymbol) {
				discoveryTrace.TraceEvent(TraceEventType.Error, 0, "HandleUsbEvent called, but discovery may not run in the current environment");
				return;
			}

			// USB events other than arrival and removal are ignored.
			switch (Singleton<PartitionListStubLoader>.Instance.RegisterAspectAndTestStream(e)) {
			case PartitionListStubLoader.WindowTypeStubLoader.DeviceArrival:
				ExtractBuilder();
				break;

			case PartitionListStubLoader.WindowTypeStubLoader.DeviceRemoved:
				OnDeviceRemoved();
				break;
			}
		}

		static bool IsSyncCardDevice(FTDI.FT_DEVICE_INFO_NODE deviceInfo)
		{
			return deviceInfo.Description == SyncCardDescription;
		}

		static string GetSerialNumber(FTDI.FT_DEVICE_INFO_NODE deviceInfo)
		{
			return deviceInfo.SerialNumber;
		}

		static MethodManagerRegistryTree FindCardBySerialNumber(string serialNumber)
		{
			var lookup = new CardLookup();
			lookup.serialNumber = serialNumber;
			return ConditionTreeRegistryTree.LoadControl.NavigateSolution
					.FirstOrDefault(lookup.Matches);
		}

		private static MemoryLoaderRegistryTree CreateInstance()
		{
			return new MemoryLoaderRegistryTree();
		}

		#region Nested type: SerialNumberMatcher

		sealed class SerialNumberMatcher
		{
			public string serialNumber;

			public bool Matches(MethodManagerRegistryTree card)
			{
				return card.FreeOptionsAndTestStream == serialNumber;
			}
		}

		#endregion

		#region Nested type: DisconnectedCardFilter

		sealed class DisconnectedCardFilter
		{
			public FTDI.FT_DEVICE_INFO_NODE[] connectedDevices;

			public bool IsDisconnected(MethodManagerRegistryTree card)
			{
				return !connectedDevices.Select(GetSerialNumber).Contains(card.FreeOptionsAndTestStream);
			}

			static string GetSerialNumber(FTDI.FT_DEVICE_INFO_NODE deviceInfo)
			{
				return deviceInfo.SerialNumber;
			}
		}

		#endregion

		#region Nested type: CardLookup

		sealed class CardLookup
		{
			public string serialNumber;

			public bool Matches(MethodManagerRegistryTree card)
			{
				return card.FreeOptionsAndTestStream == serialNumber;
			}
		}

		#endregion
	}
}
