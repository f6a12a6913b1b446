/*
 * Command listing assignable functions: Execute wraps the results source in a query, adds switch
 * filters via BuildActivator, then CloseDisk exports or prints the results, and the using block
 * disposes the query afterwards.
 */
using PRIRORA.AssignerLib;
using PRIRORA.CmdInterp;
using PRIRORA.Diagnostics;

using static PRIRORA.CmdInterp.ResultOutput;

namespace PRIRORA.Assigner {
	sealed class ActivityStackConditionInfo : MenuServiceConditionInfo {
		private readonly GetResults<AssignableFunction> getResults;

		public ActivityStackConditionInfo(string name, string description, GetResults<AssignableFunction> getResults) {
			this.getResults = getResults;

			Cmd = new Cmd(name, description, Execute, ViewCommand);
		}

		private void Execute(UserArgumentValues args) {
			using (var q = new Query<AssignableFunction>(getResults)) {
				BuildActivator(args, q);

				CloseDisk(args, q);
			}
		}
	}
}
