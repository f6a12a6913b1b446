/*
 * When run, builds one data header for each project item the client reports, taken from the first
 * matching input entry. It then sends all the headers in a single version-check request, which was
 * created as a child at construction.
 */
using System.Linq;
using PRIRORA.NetworkTypes.DirectData;

namespace Project {
	internal class MethodContext : ImageSettings {
		private readonly PathTree namesDisposed;

		public MethodContext(IconStream parent, string jobName, ControlManager proxy)
			: base(parent, jobName, proxy) {
			// Created in the constructor, so it is a child, counted in progress, before UpdatePath
			// runs.
			namesDisposed = new PathTree(this, "Check data version for " + proxy.Details.TagName, proxy,
				new ClientCheckDataVersionWorkRequest(proxy.Details.TagName));
		}

		protected override void UpdatePath()
		{
            //
            // Get Project items and try to update each file
            //
            var items =
				CleanCommand().Where(reasonProcess => reasonProcess.ItemType != PRIRORA.NetworkTypes.DirectData.ProjectItemType.Layout);
			foreach (
				PRIRORA.NetworkTypes.DirectData.ProjectItemStatusData item in items) {
				var prjItem = SplitProcess(InputData.OfType<PRIRORA.NetworkTypes.DirectData.ProjectItemData>(),
					item).FirstOrDefault();
				// Items that have no matching input entry are skipped.
				if(prjItem != null) {
					namesDisposed.InputData.Add(new PRIRORA.NetworkTypes.DirectData.ProjectItemData(namesDisposed.Proxy.Details.TagName, PRIRORA.NetworkTypes.DirectData.ClientDataHeader.ExtractDataheader(prjItem.Data)));
				}
			}
			// Runs even when no headers were added.
			namesDisposed.IncreaseStore();
		}
	}
}
