/*
 * Command over assignable controls whose Execute builds one query from the results source, passes
 * it first to ToggleContext and then to BuildActivator, and disposes it once both return.
 */
using PRIRORA.AssignerLib;
using PRIRORA.CmdInterp;
using PRIRORA.Diagnostics;

using static PRIRORA.CmdInterp.ResultOutput;

namespace PRIRORA.Assigner {
	sealed class DriveStreamConditionInfo : QueueLoaderConditionInfo {
		private readonly GetResults<AssignableControl> getResults;

		public DriveStreamConditionInfo(string name, string description, GetResults<AssignableControl> getResults) {
			this.getResults = getResults;

			Cmd = new Cmd(name, description, Execute, OrderWindow);
		}

		private void Execute(UserArgumentValues args) {
			using (var q = new Query<AssignableControl>(getResults)) {
				ToggleContext(args, q);

				BuildActivator(args, q);
			}
		}
	}
}
