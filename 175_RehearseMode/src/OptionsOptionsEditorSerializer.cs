/*
 * Tracks the total number of record sub-domains across a fixed snapshot of regularities and
 * reports when that total changes. When the displayed regulars of any regularity change, the whole
 * total is recomputed and the count event fires only if it differs. The regularity is then queued
 * into a batcher, which hands it to its callback later.
 */
namespace RehearseMode
{
    using System;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.Linq;
	using PRIRORA.SolraLor;
	using PRIRORA.SolraLor.Domains;
	using PRIRORA.NetworkTypes;
	using PRIRORA.RehearseMode;
	using PRIRORA.UtilsLib;


	internal sealed partial class OptionsOptionsEditorSerializer
	{
		private readonly ISpecifiesRehearsalPaths rehearsalPaths;
		private readonly AssignerRegularity[] regularities;
		private readonly Batcher<AssignerRegularity> changedRegularities;
		private int recordDomainCount;


		internal OptionsOptionsEditorSerializer(ISpecifiesRehearsalPaths rehearsalPaths)
		{
			this.rehearsalPaths = rehearsalPaths;

			// Snapshot taken once, so regularities added to the source later are never counted.
			regularities = rehearsalPaths.Regularities.ToArray();
			changedRegularities = new Batcher<AssignerRegularity>("PathMonitor", RehearsalEnvironment.Trace, OrderTreeNode, 1000);

			// The total is computed before subscribing, so the first change compares against a
			// real previous count.
			UpdateRecordDomainCount();

			rehearsalPaths.DisplayedRegularsChanged += OnDisplayedRegularsChanged;
		}


		private IEnumerable<AssignerRegularity> Regularities => regularities;

		private int RecordDomainCount
		{
			get => recordDomainCount;
			set => recordDomainCount = value;
		}


		private void UpdateRecordDomainCount()
		{
			// Sums CountRecordDomains over every regularity starting from 0, so an empty snapshot
			// gives 0.
			RecordDomainCount = Regularities.Aggregate(0, AccumulateRecordDomains);
		}

		private int CountRecordDomains(AssignerRegularity regularity)
		{
			DomainsManager domains = RehearsalEnvironment.ViewServer;
			SubHost host = rehearsalPaths.GetSubHostMappedToRegularity(regularity);

			return rehearsalPaths.GetDisplayedRegulars(regularity).Aggregate(0, (total, regular) => AddRecordDomains(total, regular, host, domains));
		}
		private void OnDisplayedRegularsChanged(object sender, RegularityEventArgs args)
		{
			AssignerRegularity regularity = args.Regularity;

			RehearsalEnvironment.Trace.TraceEvent(TraceEventType.Information, 0, "Displayed regulars of {0} have changed.", regularity);

			int previousCount = RecordDomainCount;
			UpdateRecordDomainCount();

			if (previousCount != RecordDomainCount)
			{
				RaiseRecordDomainCountChanged();
			}

			// Queued even when the total did not change.
			changedRegularities.AddData(regularity);
		}


		public event EventHandler<RegularitiesEventArgs> generatorInstance;

		private void AllocateEditor(RegularitiesEventArgs args)
		{
			generatorInstance?.Invoke(this, args);
		}


		public event EventHandler<IntValueEventArgs> valuesPosition;

		private void RaiseRecordDomainCountChanged()
		{
			valuesPosition?.Invoke(this, new IntValueEventArgs(RecordDomainCount));
		}

		private int AccumulateRecordDomains(int total, AssignerRegularity regularity)
		{
			return total + CountRecordDomains(regularity);
		}


		private static int AddRecordDomains(int total, int regular, SubHost host, DomainsManager domains)
		{
			// Each displayed regular, cast to ushort, picks a nested address under the
			// regularity's sub-host.
			Address address = host.Address.CreateNested((ushort)regular, RoutingAssignerArgs.IoStyle.None);

			// Only the first sub-domain whose name contains "Record" is used, and its sub-domains
			// are what get counted. For example, regulars 3 and 5, where only 3 has one with 4
			// sub-domains, add 4.
			Domain recordDomain = domains.GetSubDomains(address).FirstOrDefault(domain => domain.Name.Contains("Record"));

			if (recordDomain == null)
			{
				return total;
			}

			return total + domains.GetSubDomains(recordDomain.Address).Count();
		}
	}
}
