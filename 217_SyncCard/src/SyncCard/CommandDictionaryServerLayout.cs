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
	/// This class is a singleton. It is so because it monitors the hardware as a whole, not per hardware unit.
	/// </summary>
	public class CommandDictionaryServerLayout
	{
		/// <summary>
		/// Trace source for discovery events; separate from the system event trace, which only gets
		/// start, exit and card-started messages.
		/// </summary>
		private static readonly SeverityTraceSource DiscoveryTrace = new SeverityTraceSource("SyncCard.Discovery", true);

		/// <summary>
		/// Description reported by the FTDI driver for a sync card. The chip is generic, so this
		/// string is the only way a sync card is told apart from other FTDI devices.
		/// </summary>
		private const string SyncCardDescription = "FT245R USB FIFO";
		/// <summary>
		/// Serialises DiscoverCards and CloseCards, so a card is never opened and closed at the
		/// same time by the discovery and close threads.
		/// </summary>
		private readonly object cardsLock = new object();

		private static readonly Lazy<CommandDictionaryServerLayout> LazyInstance =
			new Lazy<CommandDictionaryServerLayout>(CreateInstance);

		/// <summary>
		/// Auto-reset, so one Set wakes the discovery thread once; used both for arrival events and
		/// for a stop request.
		/// </summary>
		private readonly EventWaitHandle discoveryWakeup = new AutoResetEvent(false);
		/// <summary>
		/// Set by NavigateDialog and cleared by the discovery thread, which then restarts the quick
		/// polls.
		/// </summary>
		private bool arrivalEventReceived;
		private bool discoveryEnabled;
		/// <summary>
		/// Set by EnsureDiscoveryThread before the thread starts and cleared by the thread when it
		/// exits, both under discoveryLock, so only one discovery thread runs at a time.
		/// </summary>
		private bool discoveryThreadActive;
		/// <summary>
		/// Guards the start and exit decisions of the discovery thread.
		/// </summary>
		private readonly object discoveryLock = new object();

		/// <summary>
		/// Constructor marked private to enforce singleton.
		/// </summary>
		private CommandDictionaryServerLayout()
		{
		}

		/// <summary>
		/// Gets the single instance of this class.
		/// </summary>
		public static CommandDictionaryServerLayout ExitActivator
		{
			get { return LazyInstance.Value; }
		}

		/// <summary>
		/// Should we activate discovery?
		/// </summary>
		public static bool SortReference
		{
			get
			{
				// Discovery needs a console session (real or pretended) and the FTD2XX.DLL driver
				// on disk.
				return (ProcessUtil.IsOnAConsole || ProcessUtil.PretendOnAConsole) &&
					   XmlFileContextServerLayout.LoadPage;
			}
		}

		/// <summary>
		/// Starts the discovery of sync cards.
		/// </summary>
		/// <returns>True if discovery could be started, False if not.</returns>
		public bool CleanAddin()
		{
			// Outside a console there is no USB event source, so no discovery thread is started
			// and the result is always true.
			if (!ProcessUtil.IsOnAConsole && !ProcessUtil.PretendOnAConsole)
			{
				// This is not a console environment, so we don't have a USB event arrival/removal manager.
				// Therefore something has to signal the sync cards and there was only one.
				// Hence, if the sync card has been selected, just force the existence of one sync card object.
				if (Options.Options.HasSyncCard)
				{
					DiscoveryTrace.TraceEvent(TraceEventType.Information, 0,
						"Discovery forcing existence of one instance of VirtualSyncCard for non-console environment");
					RegisterVirtualSyncCard();
				}

				return true;
			}

			// Checked separately from SortReference only so the missing driver gets its own
			// warning.
			if (!XmlFileContextServerLayout.LoadPage)
			{
				DiscoveryTrace.TraceEvent(TraceEventType.Warning, 0,
					"Discovery can not start because the FTDI driver is not installed");
				return false;
			}

			if (!SortReference)
			{
				return false;
			}

			// The thread is started before the USB callback is added, so an arrival event always
			// has a thread to wake.
			EnsureDiscoveryThread();

			// Add a USB event arrival and removal callback
			Singleton<MenuLayoutServerLayout>.Instance.ReplaceConfig(HandleUsbEvent);
			return true;
		}

		/// <summary>
		/// Starts a background check that closes the known cards which are no longer connected.
		/// </summary>
		public void AttachNode()
		{
			if (!SortReference)
			{
				return;
			}

			QuoteAddin();
		}

		/// <summary>
		/// Starts the discovery thread if it is not already running.
		/// </summary>
		public void InsertSymbol()
		{
			if (!SortReference)
			{
				return;
			}

			EnsureDiscoveryThread();
		}

		/// <summary>
		/// Stops the discovery thread and closes the connected sync cards in the background.
		/// </summary>
		/// <returns>True if discovery may run in the current environment, False if not</returns>
		public bool CheckMenuItem()
		{
			if (!SortReference)
			{
				return false;
			}

			// Closing runs on a background thread, so the caller does not wait for
			// StopDiscoveryThread.
			QuoteAddin(true);
			return true;
		}

		/// <summary>
		/// Called if the user chooses to configure any new card.
		/// </summary>
		/// <remarks>Visible for testing.</remarks>
		internal void NavigateDialog()
		{
			// The flag is set before Set so the woken thread sees it and restarts the five quick
			// polls.
			arrivalEventReceived = true;
			discoveryWakeup.Set();
		}

		/// <summary>
		/// Called if the user chooses to not configure any new card.
		/// </summary>
		private void OnNewCardSkipped()
		{
			QuoteAddin();
		}

		/// <summary>
		/// Makes sure there's a sync card discovery thread running unless discovery has been disabled.
		/// </summary>
		private void EnsureDiscoveryThread()
		{
			lock (discoveryLock)
			{
				// Must be true before Start, or the thread loop exits at once; a pending stop
				// request of an active thread is cancelled.
				discoveryEnabled = true;
				if (discoveryThreadActive)
				{
					// The thread is already active.
					return;
				}

				discoveryThreadActive = true;
				Thread thread = new Thread(DiscoveryThreadProc)
				{
					IsBackground = true, // will not stop the application from exiting
					Name = "Sync Card Manager Discovery Thread"
				};
				thread.Start();
				ToolbarEventArgsServerLayout.UncheckMethod(thread);
			}
		}

		private bool ContinueDiscovery()
		{
			lock (discoveryLock)
			{
				if (!discoveryEnabled)
				{
					discoveryThreadActive = false;
				}

				return discoveryEnabled;
			}
		}

		/// <summary>
		/// Requests the sync card discovery thread to exit even if the currently configured wait time hasn't
		/// expired yet, and waits for it to exit.
		/// </summary>
		private void StopDiscoveryThread()
		{
			discoveryEnabled = false;
			discoveryWakeup.Set();

			// Polls the flag instead of joining, because the thread handle is not kept; this
			// blocks until the current DiscoverCards call ends or discovery is enabled again.
			while (discoveryThreadActive && !discoveryEnabled)
			{
				Thread.Sleep(100);
			}
		}

		/// <summary>
		/// The actual discovery thread. Will discover Sync Cards at a configured interval until asked
		/// to stop.
		/// </summary>
		private void DiscoveryThreadProc()
		{
			ToolbarEventArgsServerLayout.UncheckMethod();

			PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Information, 0,
				"Sync card discovery thread starts.");

			// First do 5 polls 5 seconds apart - after that, poll every 30 seconds.
			// An arrival event starts the 5 quick polls again.

			int timesToPoll = 0;
			while (ContinueDiscovery())
			{
				// An arrival event resets the count, so the next five polls are 5 seconds apart
				// again.
				if (arrivalEventReceived)
				{
					// Arrival event - start polling again
					arrivalEventReceived = false;
					timesToPoll = 0;
				}

				if (timesToPoll < 5)
				{
					timesToPoll++;
					// WaitOne returns early on Set, so an arrival or stop request cuts the wait
					// short.
					discoveryWakeup.WaitOne(5000);
				}
				else
				{
					discoveryWakeup.WaitOne(30000);
				}

				// A stop request during the wait skips the discovery pass and ends the loop.
				if (!discoveryEnabled) continue;

				DiscoverCards();
			}

			PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Information, 0,
				"Sync card discovery thread exits.");
		}

		private void DiscoverCards()
		{
			lock (cardsLock)
			{
				try
				{
					// A null result covers no devices, a driver error and an exception; all are
					// logged inside SearchPartition.
					var filteredLevels = XmlFileContextServerLayout.SearchPartition(new FTDI(), DiscoveryTrace);
					if (filteredLevels == null)
					{
						DiscoveryTrace.TraceEvent(TraceEventType.Information, 0,
							"DiscoverCards: no FTDI devices");
						return;
					}

					foreach (var deviceInfoNode in filteredLevels)
					{
						TryDiscoverCard(deviceInfoNode);
					}
				}
				catch (Exception ex)
				{
					DiscoveryTrace.TraceEvent(TraceEventType.Error, 0, "DiscoverCards: Exception: " + ex.Message);
				}
			}
		}

		/// <summary>
		/// Tries discovering a specific card, using its unique serial string to identify it, and opens and registers it if it is new.
		/// </summary>
		/// <param name="deviceInfoNode">
		/// FTDI.FT_DEVICE_INFO_NODE for the card. This is used to see if it is in fact a sync card
		/// and to retrieve its serial string.
		/// </param>
		private static void TryDiscoverCard(FTDI.FT_DEVICE_INFO_NODE deviceInfoNode)
		{
			// Despite the name, true means keep: the device is a sync card and sync cards are
			// enabled in the options.
			var discard = false;

			// Check the description to see whether this is a sync card.
			// We have to do this because this is a generic FTDI device.
			if (Options.Options.HasSyncCard)
			{
				discard = deviceInfoNode.Description == SyncCardDescription;
			}

			if (!discard)
			{
				DiscoveryTrace.TraceEvent(TraceEventType.Verbose, 0,
					"TryDiscoverCard: \"{0}\" not valid", deviceInfoNode.Description);
				return;
			}

			// This is one of our cards - see if it is already online
			var device = new CardSerialMatch();
			device.serial = deviceInfoNode.SerialNumber;
			// A serial already held by a known card is skipped, so a card is opened only once.
			if (ResourceSetServerLayout.DisconnectAspect.UncheckMethod.Any(device.IsCardBySerial))
			{
				DiscoveryTrace.TraceEvent(TraceEventType.Verbose, 0,
					"TryDiscoverCard: {0} already discovered and online",
					device.serial);
				return;
			}

			// A new device found
			if (deviceInfoNode.Description == SyncCardDescription)
			{
				DiscoveryTrace.TraceEvent(TraceEventType.Information, 0,
					"TryDiscoverCard: New Sync Card found");

				var baseCard = OpenNewSyncCardConnection(device.serial);
				if (baseCard == null)
				{
					DiscoveryTrace.TraceEvent(TraceEventType.Information, 0,
						"TryDiscoverCard: Failed to open FTDI connection to {0}", device.serial);
					return;
				}

				DiscoveryTrace.TraceEvent(TraceEventType.Information, 0,
					"TryDiscoverCard: Opened FTDI connection to {0}", device.serial);

				if (!ClientAttributeServerLayout.UnregisterDirectory(baseCard))
				{
					DiscoveryTrace.TraceEvent(TraceEventType.Error, 0,
						"TryDiscoverCard: Failed to start Sync Card {0}", device.serial);

					// A card that opened but could not be started is closed again before
					// returning.
					baseCard.CleanAddin();
					return;
				}

				DiscoveryTrace.TraceEvent(TraceEventType.Information, 0,
					"TryDiscoverCard: Sync card {0} started", device.serial);
				// Copy to the system event log too
				PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Information, 0,
					"TryDiscoverCard: Sync card {0} started", device.serial);

				// Reuses a registered unit with the same serial, otherwise registers a new one.
				var ourCard = ResourceSetServerLayout.DisconnectAspect.ExitActivator(device.serial) as
								  ClientAttributeServerLayout
							  ?? RegisterNewCard(device.serial);

				// RegisterNewCard returns null when registration fails; the card is then closed again.
				if (ourCard == null)
				{
					DiscoveryTrace.TraceEvent(TraceEventType.Error, 0,
						"TryDiscoverCard: Failed to register Sync Card {0}", device.serial);
					baseCard.CleanAddin();
					return;
				}

				ourCard.PublishPartition(baseCard, deviceInfoNode.Description);
			}
		}

		/// <summary>
		/// Registers a newly found card as a hardware unit.
		/// </summary>
		/// <param name="serial">
		/// The card's unique serial string, which is used as the hardware unit's name.
		/// </param>
		private static ClientAttributeServerLayout RegisterNewCard(string serial)
		{
			OptionsServerLayout initializer = new OptionsServerLayout(serial);
			if (!ResourceSetServerLayout.DisconnectAspect.GenerateDockingPane(initializer))
			{
				return null;
			}

			return initializer;
		}

		/// <summary>
		/// Registers a virtual sync card as a hardware unit.
		/// </summary>
		private static void RegisterVirtualSyncCard()
		{
			DockingPaneManagerServerLayout initializer = new DockingPaneManagerServerLayout();
			ResourceSetServerLayout.DisconnectAspect.GenerateDockingPane(initializer);
		}

		/// <summary>
		/// Creates a new sync card object out of a serial string.
		/// </summary>
		/// <remarks>
		/// Called when a new Sync Card has been detected. The connection is opened and started;
		/// if it can not be opened, null is returned.
		/// </remarks>
		/// <param name="serial">
		/// The unique serial string of the new Sync Card.
		/// </param>
		private static MethodSetServerLayout OpenNewSyncCardConnection(string serial)
		{
			DiscoveryTrace.TraceEvent(TraceEventType.Information, 0,
				"OpenNewSyncCardConnection " + serial);

			MethodSetServerLayout baseCard = new MethodSetServerLayout(serial);

			if (!baseCard.SortReference())
			{
				baseCard.CleanAddin();

				DiscoveryTrace.TraceEvent(TraceEventType.Error, 0,
					"OpenNewSyncCardConnection: Failed to open new connection " + serial);
				return null;
			}

			// One-second pause between opening the connection and the UpdateDisk call.
			Thread.Sleep(1000);

			baseCard.UpdateDisk();

			return baseCard;
		}

		/// <summary>
		/// Starts a background thread that closes the cards which are no longer connected,
		/// or stops discovery and closes the connected cards if <paramref name="closeCards"/> is set.
		/// </summary>
		/// <remarks>Visible for testing</remarks>
		internal void QuoteAddin(bool closeCards = false)
		{
			Thread thread = new Thread(CloseThreadProc)
			{
				IsBackground = true, // will not stop the application from exiting
				Name = "Sync Card Manager Close Thread Callback"
			};
			// Registered before Start, unlike EnsureDiscoveryThread, which registers after.
			ToolbarEventArgsServerLayout.UncheckMethod(thread);
			thread.Start(closeCards);
		}

		private void CloseThreadProc(object state)
		{
			ToolbarEventArgsServerLayout.UncheckMethod();

			var closeCards = (bool) state;

			if (closeCards)
			{
				// Discovery is stopped before closing, so no pass can reopen a card while the
				// cards are being closed.
				StopDiscoveryThread();
			}

			CloseCards(closeCards);
		}

		private void CloseCards(bool closeAll)
		{
			lock (cardsLock)
			{
				try
				{
					IEnumerable<StreamCollectionServerLayout> disconnectedCards = null;
					DeviceListFilter container = new DeviceListFilter();
					container.devices = XmlFileContextServerLayout.SearchPartition(new FTDI(), DiscoveryTrace);

					// With no device list, known cards are closed only when closeAll is false;
					// when closeAll is true nothing is closed.
					if (container.devices == null)
					{
						// Error already logged!
						if (!closeAll)
						{
							foreach (StreamCollectionServerLayout osc in ResourceSetServerLayout.DisconnectAspect.UncheckMethod)
							{
								osc.ExitView();
							}
						}

						return;
					}

					// Find the cards that we know about, but which are not in devInfoList - we need to close those.
					container.devices = container.devices.Where(IsSyncCard).ToArray();

					if (closeAll)
					{
						// Close every known card that is still plugged in.
						disconnectedCards =
							Utils.ToolboxOptionsServerLayout.LoadPage(
								container.devices
										   .Select(GetSerial)
										   .Select(FindCardBySerial));
					}
					else
					{
						// ToArray takes a snapshot, so the known card collection is not enumerated
						// while cards are being closed.
						disconnectedCards =
							ResourceSetServerLayout.DisconnectAspect.UncheckMethod.Where(container.IsNotPluggedIn).
								ToArray();
					}

					foreach (var disconnectedCard in disconnectedCards)
					{
						disconnectedCard.ExitView();
					}
				}
				catch (Exception ex)
				{
					DiscoveryTrace.TraceEvent(TraceEventType.Error, 0,
						"ERROR: CloseCards: Exception: " + ex);
				}
			}
		}

		/// <summary>
		/// Called on a USB arrival or removal event. Depending on the action the event maps to,
		/// either the discovery thread is woken up or the disconnected cards are closed.
		/// </summary>
		/// <param name="sender">The event source.</param>
		/// <param name="e">The USB event.</param>
		private void HandleUsbEvent(object sender, EventArrivedEventArgs e)
		{
			if (!SortReference)
			{
				DiscoveryTrace.TraceEvent(TraceEventType.Error, 0,
					"HandleUsbEvent called, but discovery may not run in the current environment");
				return;
			}

			// Maps the WMI event to an action; other actions are ignored.
			var action = Singleton<MenuLayoutServerLayout>.Instance.DisconnectContext(e);

			switch (action)
			{
				case MenuLayoutServerLayout.OutlineAttributeServerLayout.EnableMethod:
					NavigateDialog();
					break;
				case MenuLayoutServerLayout.OutlineAttributeServerLayout.EnableOptions:
					OnNewCardSkipped();
					break;
			}
		}

		/// <summary>
		/// Determines whether the given device is a sync card.
		/// </summary>
		/// <param name="deviceInfoNode">The FTDI device info node.</param>
		private static bool IsSyncCard(FTDI.FT_DEVICE_INFO_NODE deviceInfoNode)
		{
			return deviceInfoNode.Description == SyncCardDescription;
		}

		/// <summary>
		/// Formats the serial from the given device info node
		/// </summary>
		/// <param name="deviceInfoNode">The FTDI device info node.</param>
		/// <returns>The serial number of the device.</returns>
		private static string GetSerial(FTDI.FT_DEVICE_INFO_NODE deviceInfoNode)
		{
			return deviceInfoNode.SerialNumber;
		}


		private static StreamCollectionServerLayout FindCardBySerial(string serial)
		{
			CardSerialLookup initializer = new CardSerialLookup();
			initializer.serial = serial;
			return ResourceSetServerLayout.DisconnectAspect.UncheckMethod.FirstOrDefault(initializer.IsCardBySerial);
		}

		/// <summary>
		/// Factory method used by Lazy to create the singleton object.
		/// </summary>
		/// <returns>The only instance of the container (hopefully *the* only one).</returns>
		private static CommandDictionaryServerLayout CreateInstance()
		{
			return new CommandDictionaryServerLayout();
		}

		/// <summary>
		/// Stores the serial string of the FTDI device.
		/// </summary>
		private sealed class CardSerialMatch
		{
			public string serial;

			/// <summary>
			/// Determines whether the specified <paramref name="card" /> has the stored serial.
			/// </summary>
			/// <param name="card">The OSC card.</param>
			/// <returns>
			///   <c>true</c> if the card has the stored serial; otherwise, <c>false</c>.
			/// </returns>
			public bool IsCardBySerial(StreamCollectionServerLayout card)
			{
				return card.OrderAssembly == serial;
			}
		}

		/// <summary>
		/// Stores the enumerated ftdi device list
		/// </summary>
		private sealed class DeviceListFilter
		{
			public FTDI.FT_DEVICE_INFO_NODE[] devices;

			/// <summary>
			/// Compares the specified <paramref name="card"/> to the ftdi device list and returns whether it is missing from it.
			/// </summary>
			/// <param name="card">The OSC card.</param>
			/// <returns>
			///   <c>true</c> if the card is not plugged in; otherwise, <c>false</c>.
			/// </returns>
			public bool IsNotPluggedIn(StreamCollectionServerLayout card)
			{
				// Card serials are compared with the device serials by exact string equality.
				return !devices.Select(GetDeviceSerial).Contains(card.OrderAssembly);
			}

			private static string GetDeviceSerial(FTDI.FT_DEVICE_INFO_NODE deviceInfoNode)
			{
				return deviceInfoNode.SerialNumber;
			}
		}

		/// <summary>
		/// Stores the supplied serial to be compared to OSC cards.
		/// </summary>
		private sealed class CardSerialLookup
		{
			public string serial;

			/// <summary>
			/// Determines whether the specified <paramref name="card"/> has the stored serial.
			/// </summary>
			/// <param name="card">The OSC card.</param>
			/// <returns>
			///   <c>true</c> if the card has the stored serial; otherwise, <c>false</c>.
			/// </returns>
			public bool IsCardBySerial(StreamCollectionServerLayout card)
			{
				return card.OrderAssembly == serial;
			}
		}
	}
}
