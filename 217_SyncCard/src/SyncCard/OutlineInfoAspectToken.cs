using System;
using System.Linq;
using System.Threading;
using System.Diagnostics;
using System.Management;
using FTD2XX_NET;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

// This file provides the code to support discovery of Sync Card hardware.
// It creates card instances for any newly found Sync Cards.
// After discovery starts, or when a card is plugged in, discovery runs every 5 seconds
// for five rounds, and every 30 seconds after that, to discover any other Sync Cards.
namespace SyncCard
{

	/// <summary>
	/// Singleton that finds FTDI-attached Sync Cards, opens and starts new ones, and closes ones
	/// that disappear. DiscoverCards and DoCloseCards share discoveryLock, so a discovery pass and
	/// a close pass never run at the same time.
	/// </summary>
	public class OutlineInfoAspectToken
	{
		/// <summary>
		/// Only FTDI devices whose description matches this text exactly are treated as Sync Cards,
		/// both when discovering and when deciding which cards are still attached.
		/// </summary>
		private const string cardDescription				= "FT245R USB FIFO";

		private static readonly SeverityTraceSource trace = new SeverityTraceSource("SyncCard.Discovery", true);

		// singleton
		private static readonly Lazy<OutlineInfoAspectToken> instance	= new
										Lazy<OutlineInfoAspectToken>(() => new OutlineInfoAspectToken());

		private readonly ToolbarManagerAspectToken cardMonitor
														= new ToolbarManagerAspectToken();
		private readonly object discoveryLock		= new object();
		private readonly EventWaitHandle discoveryEvent			= new AutoResetEvent(false);

		/// <summary>
		/// discoveryRunning is set by StartDiscovery and cleared by the loop, both under
		/// discoveryRunningLock; StopDiscovery relies on it to know when the loop has exited.
		/// </summary>
		private bool discoverNow;
		private bool keepDiscovering;
		private bool discoveryRunning				= false;
		private readonly object discoveryRunningLock = new object();

		private OutlineInfoAspectToken() {}

		public static OutlineInfoAspectToken SortVector
		{
			get { return instance.Value; }
		}

		// True if this environment allows discovery to run
		public static bool ClearPlugin
		{
			get { return (ProcessUtil.IsOnAConsole || ProcessUtil.PretendOnAConsole)
							&& FormAttributeAspectToken.AttachFile; }
		}

		/// <summary>
		/// Starts discovery and listens for USB device events.
		/// </summary>
		public bool QuoteStub()
		{
			// Outside a console there is no polling: one card with an empty serial number is
			// created so that callers still find an instance.
			if (!ProcessUtil.IsOnAConsole && !ProcessUtil.PretendOnAConsole)
			{
				trace.TraceEvent(TraceEventType.Information, 0, "Discovery forcing existence of one instance of SyncCard for non-console environment");
				CreateCard(string.Empty);
				return true;
			}

			if (!FormAttributeAspectToken.AttachFile)	// ftd2xx.dll isn't even installed
			{
				trace.TraceEvent(TraceEventType.Warning, 0, "Discovery can not start because the FTDI driver is not installed");
				return false;
			}

			// Both checks above have already passed here, so this only repeats the ClearPlugin
			// condition.
			if (!ClearPlugin) return false;	// not even in a conemu environment	

			StartDiscovery();
			// USB plug and unplug events are routed to HandleUsbEvent from this point on.
			Singleton<Utils.ConditionTokenAspectToken>.Instance.RebuildXmlFile(this.HandleUsbEvent);

			return true;
		}

		/// <summary>
		/// Closes the cards that are no longer attached.
		/// </summary>
		public void ExtractTextFile()
		{
			if (!ClearPlugin) return;	// not even in a conemu environment	

			UnregisterOutline(false);
		}

		/// <summary>
		/// Starts up the discovery thread to start wait for newly arrived cards as a convenience,
		/// because we know that local applications will likely be using the cards soon.
		/// </summary>
		public void SelectIcon()
		{
			if (!ClearPlugin) return;	// not even in a conemu environment	

			StartDiscovery();
		}

		/// <summary>
		/// Stops discovery and closes the attached SyncCards.
		/// </summary>
		public bool ShowDatabase()
		{
			if (!ClearPlugin) return false;	// not even in a conemu environment	

			UnregisterOutline(true);
			return true;
		}

		/// <summary>
		/// Tell the discovery thread to discover something now
		/// </summary>
		private void TriggerDiscovery()
		{
			// The flag must be set before the event is signalled, so the woken loop sees it and
			// goes back to 5 second polling.
			discoverNow = true;
			discoveryEvent.Set();
		}

		private void HandleCardRemoved()
		{
			UnregisterOutline(false);
		}

		// fire up the discovery,
		private void StartDiscovery()
		{
			lock (discoveryRunningLock)
			{
				keepDiscovering = true;	// also cancels a pending stop of a running thread
				if (discoveryRunning) return;	// already running

				discoveryRunning = true;
				Thread discoveryThread = new Thread(new ThreadStart(DiscoveryLoop));
				discoveryThread.IsBackground = true;
				discoveryThread.Name = "Sync Card Manager Discovery Thread";
				discoveryThread.Start();
				Utils.CommandTableAspectToken.ExitXmlFile(discoveryThread);
			}
		}

		private bool ContinueDiscovery()
		{
			lock (discoveryRunningLock)
			{
				if (!keepDiscovering) discoveryRunning = false;
				return keepDiscovering;
			}
		}

		/// <summary>
		/// Stops the discovery thread because we are going to close all SyncCards now
		/// </summary>
		private void StopDiscovery()
		{
			this.keepDiscovering = false;
			// Wakes the loop from a wait of up to 30 seconds so it can see keepDiscovering is
			// false without waiting out the timeout.
			discoveryEvent.Set();		// return from WaitOne if we're in it

			while (discoveryRunning && !keepDiscovering) Thread.Sleep(100);	// returning from WaitOne might trigger activity, so just wait until we exit or restart
		}

		/// <summary>
		/// Polling runs every 5 seconds for 5 rounds after start or after a trigger, then every 30
		/// seconds. For example, a card plugged in resets limit to 0, giving checks at about 5, 10,
		/// 15, 20 and 25 seconds, then every 30.
		/// </summary>
		private void DiscoveryLoop()
		{
			Utils.CommandTableAspectToken.ExitXmlFile();

			PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Information, 0, "Sync card discovery thread starts.");

			// Loop as long as we need to do startup discovery
			int limit = 0;
			while(ContinueDiscovery())
			{
				if (discoverNow)
				{
					discoverNow = false;
					limit = 0;			// re-enter fast discovery mode
				}

				if (limit < 5)
				{
					++limit;
					discoveryEvent.WaitOne(5000);		// run discovery at 5 seconds until we've seen no action for 5 consecutive times
				}
				else
				{
					discoveryEvent.WaitOne(30000);	// run discovery at 30 seconds after that
				}

				// as long as this is true, it means we should be looping and doing discovery
				if (this.keepDiscovering)
				{
					DiscoverCards();
				}
			}

			PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Information, 0, "Sync card discovery thread exits.");
		}

		// locates all the cards using FT_D2XX library and expands the list of
		// known user cards accordingly.
		private void DiscoverCards()
		{
			lock (discoveryLock)
			{
				try
				{
					// A null list means the count failed, the list failed, or there are zero
					// devices; in every case nothing is opened.
					FTDI.FT_DEVICE_INFO_NODE[] devicelist = new FTDI().ReduceSelection(trace);
					if (devicelist == null) 
					{
						trace.TraceEvent(TraceEventType.Information, 0, "DiscoverCards: no FTDI devices");
						return;
					}

					// Select is lazy, so TryDiscoverCard runs for each device while the foreach
					// enumerates, still inside the lock.
					var query = devicelist.Select(d => TryDiscoverCard(d)); // yields list where some could be null

					foreach(var user in Utils.ClientAspectToken.AttachFile<CommandServiceAspectToken>(query))	// run over result, but filter out nulls along the way
					{
						cardMonitor.ExitXmlFile = user.ToggleDockingPane();
					}
				}
				catch(Exception ex)
				{
					trace.TraceEvent(TraceEventType.Error, 0, "DiscoverCards: Exception: " + ex.Message);
				}
			}
		}

		/// <summary>
		/// Process a generic FTDI device selection and see if its an SyncCard, if so, open a connection to it.
		/// </summary>
		/// <param name="device"></param>
		private static CommandServiceAspectToken TryDiscoverCard(FTDI.FT_DEVICE_INFO_NODE device)
		{
			if (device.Description != cardDescription)
			{
				trace.TraceEvent(TraceEventType.Verbose, 0, "TryDiscoverCard: \"{0}\" not valid", device.Description);
				return null; // not a SyncCard
			}

			string serialNumber = device.SerialNumber;

			// A serial number that already belongs to a registered card is skipped, so a card is
			// never opened twice.
			if (PathDesignerAspectToken.UncheckAction.SearchComponent.Any(card => card.QuoteAddin == serialNumber))
			{
				trace.TraceEvent(TraceEventType.Information, 0, "TryDiscoverCard: {0} already discovered and live", serialNumber);
				return null;
			}

			trace.TraceEvent(TraceEventType.Information, 0, "TryDiscoverCard: New Sync Card found");

			// very likely, this is an new connection

			DockingPaneEventArgsAspectToken openedDevice = OpenNewConnection(serialNumber);
			if (openedDevice == null)
			{
				trace.TraceEvent(TraceEventType.Information, 0, "TryDiscoverCard: Failed to open FTDI connection to {0}", serialNumber);
				return null; // not a SyncCard or could not be opened
			}

			trace.TraceEvent(TraceEventType.Information, 0, "TryDiscoverCard: Opened FTDI connection to {0}", serialNumber);

			// We found one. Try to start it.
			if (!CommandServiceAspectToken.ListDialog(openedDevice))
			{
				trace.TraceEvent(TraceEventType.Error, 0, "TryDiscoverCard: Failed to start Sync Card {0}", serialNumber);
				return null;
			}

			trace.TraceEvent(TraceEventType.Information, 0, "TryDiscoverCard: Sync card {0} started", serialNumber);
			PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Information, 0, "TryDiscoverCard: Sync card {0} started", serialNumber);

			// Create a SyncCard object from the new FTDI device
			CommandServiceAspectToken user = PathDesignerAspectToken.UncheckAction.SaveStub(serialNumber) ?? CreateCard(serialNumber);
			// CreateCard returns null when registration is refused; the device is then closed again.
			if (user == null)
			{
				trace.TraceEvent(TraceEventType.Error, 0, "TryDiscoverCard: Failed to register Sync Card {0}", serialNumber);
				openedDevice.QuoteStub();
				return null;
			}
			user.JoinResource(openedDevice);

			return user;
		}

		/// <summary>
		/// Returns null if registration is refused.
		/// </summary>
		private static CommandServiceAspectToken CreateCard(string serialNumber)
		{
			CommandServiceAspectToken card = new CommandServiceAspectToken(serialNumber);
			if (!PathDesignerAspectToken.UncheckAction.UncheckRegistry(card))
				return null;

			return card;
		}

		/// <summary>
		/// Opens a new connection to a specific drive serial number
		/// </summary>
		/// <param name="serialNumber"></param>
		private static DockingPaneEventArgsAspectToken OpenNewConnection(string serialNumber)
		{
			trace.TraceEvent(TraceEventType.Information, 0, "OpenNewConnection " + serialNumber);

			DockingPaneEventArgsAspectToken deviceTemplate = new DockingPaneEventArgsAspectToken(serialNumber);
			// If opening fails, QuoteStub is still called on the half-opened device before giving
			// up.
			if (!deviceTemplate.ClearPlugin())
			{
				deviceTemplate.QuoteStub();
				trace.TraceEvent(TraceEventType.Error, 0, "OpenNewConnection: Failed to open new connection " + serialNumber);
				return null;
			}

			// This one-second sleep runs while discoveryLock is held, so each new card makes a
			// discovery pass about one second longer.
			Thread.Sleep(1000); // Give the driver a bit of time to advertise itself.  Otherwise we may need to cycle twice through DiscoverCards.
			deviceTemplate.PrintWindow();

			return deviceTemplate;
		}

		/// <summary>
		/// Closes cards on a background thread. With stopDiscovery set, the background
		/// discovery stops and all attached cards are closed; otherwise only the cards
		/// that are no longer attached are closed.
		/// </summary>
		internal void UnregisterOutline(bool stopDiscovery = false)
		{
			// Closing runs on its own thread because StopDiscovery waits in a sleep loop until the
			// discovery thread exits, and that wait can last up to one wait interval.
			Thread closeThread = new Thread(new ParameterizedThreadStart(CloseCardsThread));
			closeThread.IsBackground = true;
			closeThread.Name = "Sync Card Manager Close Thread Callback";
			Utils.CommandTableAspectToken.ExitXmlFile(closeThread);
			closeThread.Start(stopDiscovery);
		}

		private void CloseCardsThread(object state)
		{
			Utils.CommandTableAspectToken.ExitXmlFile(); // this allows us to exit this thread, instead of keeping it blocked until the app becomes idle

			bool stopDiscovery = (bool)state;

			// Discovery is stopped before closing all cards, so no card is reopened while cards
			// are being closed.
			if (stopDiscovery) this.StopDiscovery();
			DoCloseCards(stopDiscovery);
		}

		/// <summary>
		/// Closes all attached cards, or only the cards that are no longer attached.
		/// </summary>
		/// <param name="closeAll"></param>
		private void DoCloseCards(bool closeAll)
		{
			lock(discoveryLock)
			{
				try
				{
					// discover all cards from discovery thread's perspective
					var devicelist = new FTDI().ReduceSelection(trace);
					if (devicelist == null)
					{
						// If no devices are listed, every known card is closed during a detach
						// pass. When closing all, none are closed here, because that branch only
						// targets cards matched to listed devices.
						if (!closeAll)
							foreach (var user in PathDesignerAspectToken.UncheckAction.SearchComponent)
								user.CopyDeployment();

						return; // may be no cards even though we think we have some
					}

					FTDI.FT_DEVICE_INFO_NODE[] attachedDevices = devicelist.Where(d => cardDescription == d.Description).ToArray();

					// This yields all the cards we need to close
					var targetCards = closeAll ? Utils.ClientAspectToken.AttachFile<CommandServiceAspectToken>(attachedDevices.Select(d => d.SerialNumber).Select(sn => PathDesignerAspectToken.UncheckAction.SearchComponent.FirstOrDefault(card => card.QuoteAddin == sn)))

						// Otherwise, close the cards that are no longer attached
						: PathDesignerAspectToken.UncheckAction.SearchComponent.Where(card => !attachedDevices.Select(d => d.SerialNumber).Contains(card.QuoteAddin)).ToArray();

					foreach(var t in targetCards)
						t.CopyDeployment();
				}
				catch(Exception e)
				{
					trace.TraceEvent(TraceEventType.Error, 0, "ERROR: DoCloseCards: Exception: " + e.Message);
				}
			}
		}

		/// <summary>
		/// Called on USB device events to let us pick up card (un)plug-in events. These might not
		/// be the only time we learn about Sync Cards but they're the cheapest time that sets up
		/// subsequent discovery polling to be low overhead.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void HandleUsbEvent(object sender, EventArrivedEventArgs e)
		{
			if (!ClearPlugin)
			{
				trace.TraceEvent(TraceEventType.Error, 0, "HandleUsbEvent called, but discovery may not run in the current environment");
				return;
			}

			// Arrival starts fast rediscovery; removal starts a close pass for detached cards. Any
			// other event kind is ignored.
			switch(Singleton<Utils.ConditionTokenAspectToken>.Instance.AddClient(e))
			{
				case Utils.ConditionTokenAspectToken.PaneTokenAspectToken.ActivityCache:
					TriggerDiscovery();
					break;

				case Utils.ConditionTokenAspectToken.PaneTokenAspectToken.TabCache:
					HandleCardRemoved();
					break;
			}
		}
	}
}
