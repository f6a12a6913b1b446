/*
 * Keeps a running total of record channels across the regularities provided by a path specifier.
 * The total is recomputed whenever the specifier reports that a regularity's displayed regulars
 * changed. ChannelCountChanged is raised only when the total actually differs. Each changed
 * regularity is then queued in a batcher that hands groups of them to PublishPartition.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.RehearseMode;
using PRIRORA.UtilsLib;

namespace RehearseMode
{
	internal sealed partial class StubDirectoryManager
	{
		/// <summary>
		/// Regularities are copied into an array once, so later changes to the specifier's set are
		/// not seen. The first count is taken before subscribing and raises no event.
		/// </summary>
		internal StubDirectoryManager(ISpecifiesRehearsalPaths pathSpecifier)
		{
			this.pathSpecifier = pathSpecifier;
			this.regularities = Enumerable.ToArray<AssignerRegularity>(pathSpecifier.Regularities);
			this.batcher = new Batcher<AssignerRegularity>("PathMonitor", RehearsalEnvironment.Trace, new Action<AssignerRegularity[]>(this.PublishPartition), 1000);
			this.UpdateChannelCount();
			pathSpecifier.DisplayedRegularsChanged += this.OnDisplayedRegularsChanged;
		}

		public event EventHandler<RegularitiesEventArgs> RegularitiesChanged;

		public event EventHandler<IntValueEventArgs> ChannelCountChanged;

		private void OnRegularitiesChanged(RegularitiesEventArgs e)
		{
			EventHandler<RegularitiesEventArgs> eventHandler = this.RegularitiesChanged;
			if (eventHandler != null)
			{
				eventHandler(this, e);
			}
		}

		private void OnChannelCountChanged()
		{
			EventHandler<IntValueEventArgs> eventHandler = this.ChannelCountChanged;
			if (eventHandler != null)
			{
				eventHandler(this, new IntValueEventArgs(this.ChannelCount));
			}
		}

		/// <summary>
		/// Accumulator step for the Aggregate call in UpdateChannelCount.
		/// </summary>
		private int AddChannels(int total, AssignerRegularity regularity)
		{
			return total + this.CountChannels(regularity);
		}

		private readonly ISpecifiesRehearsalPaths pathSpecifier;

		private readonly AssignerRegularity[] regularities;

		private readonly Batcher<AssignerRegularity> batcher;

		private int channelCount;

		private IEnumerable<AssignerRegularity> Regularities
		{
			get
			{
				return this.regularities;
			}
		}

		private int ChannelCount
		{
			get
			{
				return this.channelCount;
			}
			set
			{
				this.channelCount = value;
			}
		}

		/// <summary>
		/// Sums from zero, so the count is 0 when there are no regularities. Assigning the property
		/// raises nothing; callers compare old and new values themselves.
		/// </summary>
		private void UpdateChannelCount()
		{
			this.ChannelCount = this.Regularities.Aggregate(0, new Func<int, AssignerRegularity, int>(this.AddChannels));
		}

		/// <summary>
		/// Adds the record channels of each displayed regular under the sub-host mapped to this
		/// regularity; for example, regulars with 4 and 0 channels give 4.
		/// </summary>
		private int CountChannels(AssignerRegularity regularity)
		{
			DomainsManager domainsManager = RehearsalEnvironment.DetachPackage;
			SubHost subHost = this.pathSpecifier.GetSubHostMappedToRegularity(regularity);
			return Enumerable.Aggregate<int, int>(this.pathSpecifier.GetDisplayedRegulars(regularity), 0, (int total, int regular) => total + StubDirectoryManager.CountRecordChannels(domainsManager, subHost, regular));
		}

		/// <summary>
		/// Builds the regular's nested address under the sub-host, narrowing the regular to ushort.
		/// It then takes the first sub-domain whose name contains "Record" and counts that domain's
		/// sub-domains, returning 0 when none matches.
		/// </summary>
		private static int CountRecordChannels(DomainsManager domainsManager, SubHost subHost, int regular)
		{
			Address address = ((Domain)subHost).Address.CreateNested((ushort)regular, default(IoStyle));
			Domain recordDomain = Enumerable.FirstOrDefault<Domain>(domainsManager.GetSubDomains(address, default(IoStyle), Signals.None), (Domain domain) => domain.Name.Contains("Record"));
			if (recordDomain == null)
			{
				return 0;
			}
			return Enumerable.Count<Domain>(domainsManager.GetSubDomains(recordDomain.Address, default(IoStyle), Signals.None));
		}

		/// <summary>
		/// The regularity goes to the batcher even when the total is unchanged, so it is still
		/// published.
		/// </summary>
		private void OnDisplayedRegularsChanged(object sender, RegularityEventArgs e)
		{
			AssignerRegularity regularity = e.Regularity;
			RehearsalEnvironment.Trace.TraceEvent(TraceEventType.Information, 0, "Displayed regulars of {0} have changed.", new object[] { regularity });
			int previousCount = this.ChannelCount;
			this.UpdateChannelCount();
			if (previousCount != this.ChannelCount)
			{
				this.OnChannelCountChanged();
			}
			this.batcher.AddData(regularity);
		}
	}
}
