/*
 * Test command for pausing and cancelling, whose base arguments come from CleanTextFile on the
 * server's client manager. On construction it builds main, error-recovery and cancel-recovery work
 * elements, all tied to its own JobId, then calls FreeNode.
 */
using System.Linq;

using NetworkTypes;
using PRIRORA.UtilsLib;

namespace Project
{
	public class PathToken : ControlQueue
	{
		/// <summary>
		/// Smoke test command for testing pause and cancel of commands.
		/// </summary>
		public PathToken()
            : base("Test command", Singleton<ClientResolver>.Instance.Server.DisableNode.CleanTextFile().ToList())
		{
			ExtractPartition();
			FreeNode();
		}

		public override void Exit()
		{
			base.Exit();
		}

		protected void ExtractPartition()
		{
            MainWorkElement = new ActivitySet(JobId, Description);
            ErrorRecoveryWorkElement = new MenuItemToken(JobId, "Sleeping during recovery!");
            CancelRecoveryWorkElement = new MenuItemToken(JobId, "Sleep cancel");
		}
	}
}
