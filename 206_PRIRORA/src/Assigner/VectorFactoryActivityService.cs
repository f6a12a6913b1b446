/*
 * Lists controls from one result source. Execute wraps getResults in a query, narrows it with the
 * switch filters, then exports it to CSV or prints it, and disposes it when done.
 */
using PRIRORA.AssignerLib;
using PRIRORA.CmdInterp;
using PRIRORA.NetworkTypes;
using PRIRORA.Diagnostics;

namespace PRIRORA.Assigner
{
	sealed class VectorFactoryActivityService : DeploymentCollectionActivityService
	{
		private readonly ResultOutput.GetResults<AssignableControl> getResults;

		public VectorFactoryActivityService(string name, string description, ResultOutput.GetResults<AssignableControl> getResults)
		{
			this.getResults = getResults;

			Cmd = new Cmd(name, description, Execute, PublishContext);
		}

		void Execute(UserArgumentValues args)
		{
			using(var query = new Query<AssignableControl>(getResults)) {
				// Filters have to be added before QuoteView, because QuoteView runs the query
				// immediately.
				ShowTemplate(args, query);
				QuoteView(args, query);
			}
		}
	}
}
