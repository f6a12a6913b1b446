using System;
using System.Diagnostics;
using System.Linq;
using PRIRORA.GpiIO;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.NetworkTypes.GpioLib;
using PRIRORA.SyncCardAdapterLib;
using PRIRORA.SyncCardInterface;
using PRIRORA.RoutingEngine.IO;

namespace SyncCardAdapter
{
	/// <summary>
	/// The sync card GPO driver that sends the output states to the
	/// sync card.
	/// </summary>
	//************************************************************************************************
	internal sealed class DatabaseCollectionOutlineAttribute : OutputDriverBase
	{
		// Public constants
		//--------------------------------------------------------------------------------------------

		public const int MaxNumber = 12 ;


		// Private data
		//--------------------------------------------------------------------------------------------

		private GpioCollection _lastStates ;

		/// <summary>
		/// Owned by the caller and required non-null; UpdateHardware reads its SyncCard on every
		/// update.
		/// </summary>
		private readonly PRIRORA.SyncCardAdapterLib.SyncCardAdapter _adapter ;	// Parent adapter


		/// <summary>
		/// Diagnostic source for trace messages
		/// </summary>
		private static readonly SeverityTraceSource TraceSource =
			new SeverityTraceSource("SyncCardAdapterLib.Gpio.OutputsDriver",
				SourceLevels.Information);

		/// <summary>
		/// Constructs the driver instance.
		/// </summary>
		/// <param name="adapter">The parent adapter</param>
		public DatabaseCollectionOutlineAttribute(PRIRORA.SyncCardAdapterLib.SyncCardAdapter adapter)
			:base(MaxNumber)
		{
			// Checked here because a null adapter would only fail later, inside UpdateHardware.
			PriroraAssert.Assert(adapter != null);

			_adapter = adapter;
		}


		///<summary>
		/// Index of this source within the rotuer
		///</summary>
		public override int Index
		{
			// Fixed slot from SyncCardIndex, so every instance reports the same index.
			get { return (int)SyncCardIndex.GPO ; }
		}

		/// <summary>
		///     Updates the GPO states.
		/// </summary>
		protected override void UpdateHardware()
		{
			TraceSource.TraceInformation(
				string.Format("Updating Sync card GPO states with {0}",
					States));

			// Kept even when no sync card is attached, so the console shows what was last asked
			// for rather than what reached the card.
			_lastStates = States;

			// The card may be absent; states are then only recorded and traced, and no retry
			// happens once a card appears.
			if (_adapter.SyncCard != null)
				_adapter.SyncCard.SendGpiOutputStates(_lastStates);
		}

		/// <summary>
		/// Console Function
		/// </summary>
		/// <param name="indent">indentation from console commands</param>
		public void NavigateLine(String indent)
		{
			Console.WriteLine(String.Format("{0}Index: {1}", indent, Index));
			Console.WriteLine(indent + "Route name: " + RouteName);
			Console.WriteLine(String.Format("{0}Routing point: {1}", indent, RoutingPoint));
			// Null until the first hardware update, so "Nothing sent" marks a driver that has
			// never updated.
			Console.WriteLine(indent + "Last sent states: " + (_lastStates?.ToString() ?? "Nothing sent"));
			Console.WriteLine(String.Format("{0}States: {1}", indent, this));
		}
	}
}
