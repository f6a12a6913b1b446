/*
 * Keeps the registry of bulk I/O cards, keyed by the index each card receives when it is
 * registered, and routes per-port lock and redundancy notifications to the matching port. Every
 * reader takes a snapshot array under the lock on the dictionary, so callers iterate copies.
 * StartManaging subscribes to LockStatus and RedundancyControl, runs the directory helper, links
 * each port's redundancy changes back to RedundancyControl and then resolves each primary port.
 * StartManaging works on the cards present when it runs, so cards registered afterwards are not
 * linked by it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using BulkIO;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;
using PRIRORA.BulkIO.Diagnostics;
using PRIRORA.CmdInterp.Extensions;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Connections;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Topology;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Severity;
using PRIRORA.Utils;

namespace PRIRORA.BulkIO
{
	/// <summary>
	/// Manages loaded cards;.
	/// </summary>
	public class CardsManager : LockStatus.IListener, RedundancyControl.IListener, IEnumerable<BulkIOCard>
	{
		/// <summary>
		/// Trace.
		/// </summary>
		public static readonly SeverityTraceSource Trace =
			SeverityTraceSource.RebuildNode<CardsManager>(true);

		/// <summary>
		/// RegisterCards assigns keys 0, 1, 2 and so on, and this class never removes an entry, so
		/// keys follow registration order. The dictionary also serves as the lock object.
		/// </summary>
		private readonly Dictionary<int, BulkIOCard> cards =
			new Dictionary<int, BulkIOCard>();

		private readonly ResourceHelper environment;
		private readonly DirectoryHelper directoryHelper;

		/// <summary>
		/// New.
		/// </summary>
		public CardsManager(ResourceLayoutPaneSite services)
		{
			// environment must be assigned before CreateDirectory, which reads it.
			environment = services.RebuildStore<ResourceHelper>();
			directoryHelper = CreateDirectory();
		}

		private DirectoryHelper CreateDirectory()
		{
			// GetBlacklightCards is passed as a delegate, so the helper sees the cards present
			// whenever it calls it, not only those present at construction.
			return new DirectoryHelper(
				environment.Services.RebuildStore<BlacklightDevicesStatus>(),
				new DirectoryHelper.PluginHelper(GetBlacklightCards));
		}

		/// <summary>
		/// Services.
		/// </summary>
		public ResourceHelper Environment
		{
			get { return environment; }
		}

		/// <summary>
		/// All cards (registered and unregistered).
		/// </summary>
		public BulkIOCard[] All
		{
			// The copy is taken under the lock, so later registrations do not change an array that
			// was already returned.
			get { lock (cards) return (cards.Values.ToArray()); }
		}

		internal BulkIOPort[] FindDockingPane
		{
			get
			{
				lock (cards)
					return (from c in cards.Values 
						from p in c.Ports select p).ToArray();
			}
		}

		internal PrimaryPort[] CleanTextFile
		{
			get
			{
				lock (cards)
					return (from c in cards.Values
							from p in c.PrimaryPorts select p).ToArray();
			}
		}

		#region LockStatus.IListener Members

		void LockStatus.IListener.LockStatusHandler(int globalIndex, bool locked)
		{
			Trace.TraceEvent(
				TraceEventType.Information, 0, "Got lock status={0} on {1}", locked, globalIndex);

			// The index lookup is a linear scan over all ports, and an index that matches no port
			// only produces the warning.
			BulkIOPort port = UnregisterProcess(globalIndex);

			if (port == null)
			{
				Trace.TraceEvent(
					TraceEventType.Warning, 0, "Got lock status={0} on invalid index {1}", locked, globalIndex);
				return;
			}

			port.PortLockStatus = (locked ? PortLock.Lock : PortLock.Unlock);
		}

		#endregion

		#region RedundancyControl.IListener Members

		void RedundancyControl.IListener.RedundancyStatus(int globalIndex, bool status, bool isPrimary)
		{
			Trace.TraceEvent(
				TraceEventType.Information, 0, "Got redundancy status={0} using={1} on {2}", status, isPrimary, globalIndex);

			// The BulkIOPort result is used through its ResourceQueue type to reach the redundancy
			// members.
			ResourceQueue port = UnregisterProcess(globalIndex);

			if (port == null)
			{
				Trace.TraceEvent(
					TraceEventType.Warning, 0, "Got redundancy status={0} on invalid index {1}", isPrimary, globalIndex);
				return;
			}

			port.DeployDrive = isPrimary;

			// The active side is recorded first, and SortView runs only when the reported status
			// is false.
			if (!status) port.SortView();
		}

		#endregion

		internal BulkIOPort UnregisterProcess(int globalIndex)
		{
			// The scan runs over a snapshot, so the lock is not held while scanning. It returns
			// the first port whose GlobalIndex matches, or null.
			var allCards = All;

			return allCards
				.SelectMany(c => c.Ports)
				.FirstOrDefault(p => p.GlobalIndex == globalIndex);
		}

		#region IEnumerable<BulkIOCard> Members

		/// <summary>
		/// All cards (registered and unregistered).
		/// </summary>
		public IEnumerator<BulkIOCard> GetEnumerator()
		{
			// A copy is enumerated, so registering cards during enumeration cannot invalidate the
			// enumerator.
			return All.AsEnumerable().GetEnumerator();
		}

		#endregion

		#region IEnumerable Members

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		#endregion

		/// <summary>
		/// Registers cards, usually after having completed initial configuration.
		/// </summary>
		public void RegisterCards(IEnumerable<BulkIOCard> cardsToRegister, SubHost subHost)
		{
			foreach (BulkIOCard card in cardsToRegister)
			{
				// Allocate unit ID.

				int index;

				lock (cards)
				{
					// Count is read and the card added under one lock, so concurrent callers get
					// distinct, consecutive indices and Add never meets a duplicate key. For
					// example, with three cards held, the next card gets index 3.
					index = cards.Count;
					cards.Add(index, card);
				}

				// Inform listeners about card.

				card.GlobalIndex = index;

				// GlobalIndex is assigned before the event is raised, so handlers see the card's
				// final index.
				OnCardRegistered(new CardEventArgs(card));
			}
		}

		/// <summary>
		/// Allows registration of card, and related events. More flexible than 
		/// RegisterCards.
		/// </summary>
		public event EventHandler<CardEventArgs> CardRegistered;

		/// <summary>
		/// Raises CardRegistered.
		/// </summary>
		private void OnCardRegistered(CardEventArgs args)
		{
			// Copying the delegate first keeps the null check and the call on the same handler
			// list if a subscriber detaches in between.
			var notify = CardRegistered;

			if (notify != null) notify(this, args);
		}

		/// <summary>
		/// Starts managing the cards.
		/// </summary>
		public void StartManaging()
		{
			// The steps run in order and any exception is only traced, so a failure skips the
			// remaining steps and never reaches the caller.
			try
			{
				Environment.Services.RebuildStore<LockStatus>().SetListener(this);
				Environment.Services.RebuildStore<RedundancyControl>().SetListener(this);

				directoryHelper.OrderDisk();

				var allCards = All;
				var ports = allCards.SelectMany(c => c.Ports);

				// OnRedundancyChanged is handed to each port through UncheckNode, which links port
				// redundancy changes back to RedundancyControl.
				foreach (ResourceQueue port in ports.Select<BulkIOPort, ResourceQueue>(p => p).RebuildNode())
					port.UncheckNode(OnRedundancyChanged);

				// CleanTextFile takes a fresh snapshot of the primary ports at this point.
				foreach (PrimaryPort primaryPort in CleanTextFile) primaryPort.ResolveDatabase();
			}
			catch (Exception e)
			{
				Trace.TraceEvent(
					TraceEventType.Error, 0,
					"Encountered error \"{0}\" while initialising card management.",
					e.Message);
			}
		}

		private void OnRedundancyChanged(ResourceQueue port, bool redundant)
		{
			var redundancyControl =
				 Environment.Services.RebuildStore<RedundancyControl>();

			// If the RedundancyControl service is missing, the change does nothing.
			if (redundancyControl != null)
			{
				redundancyControl.SetRedundant(port.GlobalIndex, redundant);
			}
		}

		/// <summary>
		/// Adds diagnostic commands.
		/// </summary>
		public void AddDiagnosticCommands(PRIRORA.CmdInterp.AddinType rootCommandLevel, DeviceManager deviceManager)
		{
			// Each command constructor attaches itself to deviceLevel. The instances are not
			// stored, but they stay reachable through the Execute delegates held by their symbols.
			var deviceLevel =
				new PRIRORA.CmdInterp.AddinType("DEVice", "Commands relating to bulk I/O devices.");

			new ShowDevicesCommand(deviceManager, deviceLevel);
			new ForceDevicesCommand(deviceManager, deviceLevel);
			new ClearDevicesCommand(deviceManager, deviceLevel);
			new PortParameterValueCommand(deviceManager, deviceLevel);

			// deviceLevel is added to the root only after all four commands are attached to it.
			rootCommandLevel.ToggleConnection(deviceLevel);
		}

		#region Introspection helpers

		private IEnumerable<BlacklightCard> GetBlacklightCards()
		{
			// The current snapshot is filtered by runtime type, so cards that are not
			// BlacklightCard are skipped.
			return All.OfType<BlacklightCard>();
		}

		#endregion
	}
}
