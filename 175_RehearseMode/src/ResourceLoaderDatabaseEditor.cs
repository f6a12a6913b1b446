/*
 * Keeps a total of record sub-domains across the specifier's regularities and reports when it
 * changes. The regularities are copied once in the constructor; the initial total is computed
 * before subscribing to DisplayedRegularsChanged, so the first change compares against a real
 * value. Each change recomputes the whole total, raises idAvailable only if it differs, and always
 * queues the changed regularity into the batcher.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.RehearseMode;
using NetworkTypes = PRIRORA.NetworkTypes;
using UtilsLib = PRIRORA.UtilsLib;

namespace RehearseMode
{
	internal sealed partial class ResourceLoaderDatabaseEditor
	{
		private readonly ISpecifiesRehearsalPaths outputID;
		private readonly NetworkTypes.AssignerRegularity[] firstLog;
		private readonly UtilsLib.Batcher<NetworkTypes.AssignerRegularity> timerHandle;
		private int namesInstance;

		internal ResourceLoaderDatabaseEditor(ISpecifiesRehearsalPaths pathsSpecifier)
		{
			outputID = pathsSpecifier;
			// ToArray snapshots the list; regularities added to the specifier later are not
			// counted.
			firstLog = pathsSpecifier.Regularities.ToArray();

			timerHandle = new UtilsLib.Batcher<NetworkTypes.AssignerRegularity>("PathMonitor", RehearsalEnvironment.Trace, CloneQueue, 1000);
			DisconnectStub();
			pathsSpecifier.DisplayedRegularsChanged += ExtractBuilder;
		}

		private IEnumerable<NetworkTypes.AssignerRegularity> SortStream
		{
			get { return firstLog; }
		}

		private int ChannelCount
		{
			get { return namesInstance; }
			set { namesInstance = value; }
		}

		private void DisconnectStub()
		{
			// Sums TestEmulator over every regularity, starting from zero.
			ChannelCount = SortStream.Aggregate(0, ProcessDrive);
		}

		private int TestEmulator(NetworkTypes.AssignerRegularity regularity)
		{
			var routingManager = RehearsalEnvironment.DisconnectStub;
            var subHost = outputID.GetSubHostMappedToRegularity(regularity);

            // For each displayed index, looks up sub-domains of the nested address under the
            // mapped sub-host, takes the first whose name contains "Record", and adds its
            // sub-domain count. With indexes 0 and 1, where only 0 has a Record domain with 3
            // children, the result is 3.
            return outputID.GetDisplayedRegulars(regularity).Aggregate(0, (total, index) =>
            {
                // The index is cast to ushort, so values above 65535 wrap.
                var recordDomain = routingManager.GetSubDomains(subHost.Address.CreateNested((ushort)index)).FirstOrDefault(domain => domain.Name.Contains("Record"));
                if (recordDomain == null)
                    return total;

                return total + routingManager.GetSubDomains(recordDomain.Address).Count();
            });
		}

		private void ExtractBuilder(object sender, RegularityEventArgs e)
		{
			var assigner = e.Regularity;

			RehearsalEnvironment.Trace.TraceEvent(TraceEventType.Information, 0, "Displayed regulars of {0} have changed.", assigner);

			var previousChannelCount = ChannelCount;
			DisconnectStub();
            if (previousChannelCount != ChannelCount)
				UncheckConnection();

			// Queued even when the total is unchanged.
			timerHandle.AddData(assigner);
		}

		public event EventHandler<RegularitiesEventArgs> variableHandle;

		private void DisconnectToolbox(RegularitiesEventArgs e)
		{
			if (variableHandle != null)
				variableHandle(this, e);
		}

		public event EventHandler<NetworkTypes.IntValueEventArgs> idAvailable;

		private void UncheckConnection()
		{
			if (idAvailable != null)
				idAvailable(this, new NetworkTypes.IntValueEventArgs(ChannelCount));
		}

		private int ProcessDrive(int total, NetworkTypes.AssignerRegularity regularity)
		{
			return total + TestEmulator(regularity);
		}
	}
}
