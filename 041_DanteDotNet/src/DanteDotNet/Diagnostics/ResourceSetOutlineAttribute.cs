/*
 * Provides the "DiagSummaryThread" command, which starts or stops the ConMon client's diagnostic
 * summary thread according to an optional shouldRun argument.
 */
using PRIRORA.DanteDotNet.Diagnostics.ConMon;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteDotNet.Diagnostics
{
	internal sealed class ResourceSetOutlineAttribute : Command
	{
		#region overridden

		/// <summary>
		/// <see cref="Command"/>
		/// </summary>
		public override CmdBase Cmd
		{
			get
			{
				return new Cmd("DiagSummaryThread",
				               "Start and Stop Diagnostic Summary Thread.",
				               Execute,
				               new OptionalArgument("shouldRun", "(True|False) Whether to run the thread."));
			}
		}
		#endregion

		#region private

		private void Execute(UserArgumentValues cmdArgs)
		{
			bool shouldRun;

			// The thread starts when shouldRun is absent or parses as true. Because of
			// short-circuiting, a value that parses as false and one that fails to parse both
			// reach the stop branch; for example, "False" and "maybe" both stop the thread.
			if (!cmdArgs.ArgumentIsPresent("shouldRun") || (cmdArgs.GetBoolValueForArgument("shouldRun", out shouldRun) && shouldRun))
			{
				DanteAPI.ConMonClient.StartDiagnosticSummaryThread();
			}
			else
			{
				DanteAPI.ConMonClient.StopDiagnosticSummaryThread();
			}
		}
		#endregion
	}
}
