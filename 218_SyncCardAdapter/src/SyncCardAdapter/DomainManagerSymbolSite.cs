/*
 * Drives a sync card's general-purpose outputs. UpdateHardware records the current States and
 * forwards them to the adapter's sync card, and EditForm prints those recorded states next to the
 * routing details as console diagnostics.
 */
using System;
using System.Diagnostics;
using PRIRORA.GpiIO;
using PRIRORA.NetworkTypes.GpioLib;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.Severity;
using PRIRORA.SyncCardAdapterLib;
using PRIRORA.UtilsLib;

namespace SyncCardAdapter
{
	sealed class DomainManagerSymbolSite : OutputDriverBase
	{
		#region Constants

		/// <summary>
		/// Hides the base constant and is passed to the base constructor.
		/// </summary>
		public new const int LAST_INDEX = 12;

		#endregion

		#region Static Fields

		static readonly SeverityTraceSource sm_trace =
			new SeverityTraceSource("SyncCardAdapterLib.Gpio.OutputsDriver", SourceLevels.Information);

		#endregion

		#region Fields

		/// <summary>
		/// Null until the first UpdateHardware call, which is when EditForm prints "Nothing sent".
		/// </summary>
		private GpioCollection m_lastSentStates;
		private readonly PRIRORA.SyncCardAdapterLib.SyncCardAdapter m_rootAdapter;

		#endregion

		#region Constructors

		public DomainManagerSymbolSite(PRIRORA.SyncCardAdapterLib.SyncCardAdapter activeSession)
			: base(LAST_INDEX)
		{
			PriroraAssert.Assert(activeSession != null);

			m_rootAdapter = activeSession;
		}

		#endregion

		#region Properties

		//IDriver
		/// <summary>
		/// Index
		/// </summary>
		public override int Index
		{
			// Fixed at 1 for every instance.
			get { return 1; }
		}

		#endregion

		#region Methods

		// IOutput
		/// <summary>
		/// Updates the hardware to match the new states.
		/// </summary>
		protected override void UpdateHardware()
		{
			sm_trace.TraceInformation(
				String.Format("Updating Sync card GPO states with {0}", States));

			// Recorded even when SyncCard is null, so it shows the states last attempted, not
			// proof of delivery.
			m_lastSentStates = States;
			m_rootAdapter.SyncCard?.SendGpiOutputStates(m_lastSentStates);
		}
		
		/// <summary>
		/// The parameter is a prefix written at the start of every printed line.
		/// </summary>
		public void EditForm(string activeSession)
		{
			Console.WriteLine(String.Format("{0}Index: {1}", activeSession, Index));
			Console.WriteLine(activeSession + "Route name: " + RouteName);
			Console.WriteLine(String.Format("{0}Routing point: {1}", activeSession, RoutingPoint));
			
			Console.WriteLine(activeSession + "Last sent states: " + (m_lastSentStates?.ToString() ?? "Nothing sent"));
			Console.WriteLine(String.Format("{0}States: {1}", activeSession, this));
		}

		#endregion
	}
}
