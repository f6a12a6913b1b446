using System.Threading.Tasks;
using PRIRORA.DanteDotNet.Profiling;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet;
using PRIRORA.UtilsLib;
using System.Diagnostics;

namespace PRIRORA.DanteDotNet.Diagnostics
{
	internal sealed class DeploymentCollectionOutlineAttribute : PRIRORA.DanteDotNet.Diagnostics.ConMon.Command
	{
		#region private

		/// <summary>
		/// Event handler that is called when the Profiler command is ran.
		/// </summary>
		/// <param name="args">
		/// Arguments passed in from the command window. Includes parameters for this command.
		/// </param>
		private void Execute(UserArgumentValues args)
		{
			// Reads the profiler without a null check, unlike TraceTardyWork, which returns early
			// when the profiler is null.
			OutlineToken.ReplacePage(DanteAPI.ConMonClient.Profiler.TardyWork);
		}

		private void TraceTardyWork()
		{
			var profiler = DanteAPI.ConMonClient.Profiler;

			// With no profiler, or no tardy records, no background task is started.
			if (profiler == null)
			{
				return;
			}

			var work = profiler.TardyWork;

			if (work.Length == 0)
			{
				return;
			}

			// The array is handed to a thread-pool task, so the command returns before the trace
			// is written.
			var traceTardyClientWork = new TraceTardyClientWork { work = work };
			// Fire and forget
			Task.Run(traceTardyClientWork.Run);
		}

		/// <summary>
		/// Writes the tardy work records to the client trace.
		/// </summary>
		private class TraceTardyClientWork
		{
			public TimedWorkRecord[] work;

			#region public

			public void Run()
			{
				try
				{
					// The debug name is cleared in finally so the pooled thread does not keep it
					// for later work.
					ThreadManager.AddAndSetDebugName("DanteDotNet.Diagnostics.ConMon.ProfilerCommand.TraceTardyClientWork");
					var data = OutlineToken.ShowNetwork(work);
					SolteRen.ConMon.Client.Trace.TraceEvent(TraceEventType.Warning, 0, "{0} has {1} records of tardy work:\n{2}", DanteAPI.ConMonClient.Name, work.Length, data);
				}
				catch (System.Exception e)
				{
					SolteRen.ConMon.Client.Trace.TraceEvent(TraceEventType.Error, 0, "TraceTardyClientWork: Exception: {0}", e);

					// Rethrows only when unhandled exceptions are set to end the process;
					// otherwise the error is traced and swallowed.
					if (ProcessUtil.UnhandledExceptionsTerminateProcess)
					{
						throw;
					}
				}
				finally
				{
					ThreadManager.ClearDebugName();
				}
			}
			#endregion
		}
		#endregion

		#region overriden

		/// <summary>
		/// <see cref="Cmd"/>
		/// </summary>
		public override CmdBase Cmd
		{
			get
			{
				return new Cmd("PROFiler", "Prints tardy ConMon client activity.", Execute);
			}
		}
		#endregion
	}
}
