/*
 * Lists functions from the getResults source. Execute wraps that source in one query, which the
 * using block disposes after both QuoteView and UnregisterReference have received the same user
 * arguments.
 */
using PRIRORA.AssignerLib;
using PRIRORA.CmdInterp;
using PRIRORA.NetworkTypes;
using PRIRORA.Diagnostics;

namespace PRIRORA.Assigner
{
	sealed class TeltanexScopeActivityService : DeploymentSiteActivityService
	{
		private readonly ResultOutput.GetResults<AssignableFunction> getResults;

		public TeltanexScopeActivityService(string name, string description, ResultOutput.GetResults<AssignableFunction> getResults)
		{
			this.getResults = getResults;

			Cmd = new Cmd(name, description, Execute, ExitTreeNode);
		}

		void Execute(UserArgumentValues args)
		{
			// The using block disposes the query even if either call throws.
			using(var query = new Query<AssignableFunction>(getResults)) {
				QuoteView(args, query);
				UnregisterReference(args, query);
			}
		}
	}
}
