/*
 * Holds one current regularity and regular selection and checks each requested selection against
 * the supported regularities and the regularity's Min to Max range. EnableAssembly is the only
 * path that changes the selection, reached from the constructor and from Input. It stores the new
 * pair and sends it to displays. It then calls ReduceAction on the TeltanexTable for both the
 * previous and the new pair where one exists, and notifies every attached AssemblyStream.
 * TeltanexTable entries exist only when a bus name is given.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace GraphicsAssigner
{
	public class DatabaseQueue : AssignerFunction
	{
		private static readonly SeverityTraceSource trace = new SeverityTraceSource("BusSelectFunction", true);

		private static readonly RegularAndRegularity emptySelection = RegularAndRegularity.Empty;

		private readonly AssignerRegularity[] supportedRegularities;

		private readonly Dictionary<RegularAndRegularity, TeltanexTable> busFunctions = new Dictionary<RegularAndRegularity, TeltanexTable>();

		private readonly List<AssemblyStream> listeners = new List<AssemblyStream>();

		private RegularAndRegularity current;

		public DatabaseQueue(string name, AssignerRegularity regularity, int regular, int displayId, string[] legend, AssignerRegularity[] identifiers, string busName = null) : base(name, regularity, regular, displayId, DisplayAs.Bus, null, InputValidity.RegulatedName, OutputValidity.RegulatedName, DisplayUnits.AssignedId, LedColourType.standard, true)
		{
			base.AddLegends(legend);
			this.supportedRegularities = identifiers;
			// Starts as the empty selection until the EnableAssembly call at the end of the
			// constructor replaces it.
			this.current = DatabaseQueue.emptySelection;
			if (!string.IsNullOrEmpty(busName))
			{
				foreach (AssignerRegularity busRegularity in identifiers)
				{
					foreach (int busRegular in busRegularity.AllRegulars())
					{
						this.busFunctions.Add(new RegularAndRegularity(busRegularity, busRegular), new TeltanexTable(busName, busRegularity, busRegular, 0, this));
					}
				}
			}
			// Selects the first identifier's minimum regular straight away, so identifiers must
			// hold at least one element, and listeners attached later miss this first notice.
			this.EnableAssembly(identifiers[0], identifiers[0].Min());
		}

		public RegularAndRegularity DeployDeployment
		{
			get
			{
				return this.current;
			}
		}

		protected override void Input(ValueEventArgs val)
		{
			RegularityRegularValueEventArgs regularValue = val as RegularityRegularValueEventArgs;
			if (regularValue == null)
			{
				DatabaseQueue.trace.TraceEvent(TraceEventType.Error, 0, "Input() received unuspported value {0}.", new object[]
				{
					val
				});
				return;
			}
			this.EnableAssembly(regularValue.Regularity, regularValue.Regular);
		}

		public void AttachDockingPane(AssemblyStream item)
		{
			this.listeners.Add(item);
		}

		public void EnableAssembly(AssignerRegularity regularity, int regular)
		{
			// None passes this check even when it is not listed, and is then range-checked against
			// None's own Min and Max.
			if (regularity != AssignerRegularity.None && !this.supportedRegularities.Contains(regularity))
			{
				DatabaseQueue.trace.TraceEvent(TraceEventType.Error, 0, "Input received unsupported regularity {0}.", new object[]
				{
					regularity
				});
				return;
			}
			int min = regularity.Min();
			int max = regularity.Max();
			// Both bounds are inclusive: with Min 1 and Max 8, regular 8 is accepted and 9 is
			// traced and dropped.
			if (regular < min || regular > max)
			{
				DatabaseQueue.trace.TraceEvent(TraceEventType.Error, 0, "Input received unsupported regular {0} for regularity {1}.", new object[]
				{
					regular,
					regularity
				});
				return;
			}
			RegularAndRegularity previous = this.current;
			RegularAndRegularity selected = new RegularAndRegularity(regularity, regular);
			this.current = selected;
			// Displays receive the new pair before the bus entries and listeners are updated.
			this.SendSelection();
			TeltanexTable previousBus;
			// ReduceAction is called on both the old and the new bus entry, so re-selecting the
			// same pair calls it twice on one entry.
			if (this.busFunctions.TryGetValue(previous, out previousBus))
			{
				previousBus.ReduceAction();
			}
			TeltanexTable selectedBus;
			if (this.busFunctions.TryGetValue(selected, out selectedBus))
			{
				selectedBus.ReduceAction();
			}
			// A None selection is still stored and sent to displays, but listeners are not told of
			// it.
			if (selected.Regularity != AssignerRegularity.None)
			{
				foreach (AssemblyStream listener in this.listeners)
				{
					listener.BuildBuilder(selected.Regularity, selected.Regular);
				}
			}
		}

		private void SendSelection()
		{
			RegularAndRegularity selected = this.current;
			base.SendToDisplays(new RegularityRegularValueEventArgs(selected.Regularity, selected.Regular), true);
		}
	}
}
