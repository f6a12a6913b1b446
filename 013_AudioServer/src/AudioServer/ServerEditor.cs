/*
 * Tracks whether a user load or a clear command is executing, by listening to a per-console event
 * control assigned to the AudioServer's ShowfileCommandDetails function and registering with the
 * lockdown registry as its project-state monitor.
 */
using PRIRORA.AssignerLib;
using PRIRORA.ConsoleRouting.Lockdown;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace AudioServer
{
	internal class ServerEditor : IRoutingLockdownProjectStateMonitor
	{
		public ServerEditor()
		{
			AddCommand();
			Singleton<LockdownRegistry>.Instance.RegisterProjectStateMonitor(this);
		}

		public bool IsLoadOrClearInProgress { get; private set; }

		private void AddCommand()
		{
			var prop = new EventAssignerControl("RoutingLockdownProjectStateMonitor.ProjectState",
				AssignerRegularity.PerConsole, 0, 0);
			prop.DisplayChanged += OnCommandDetailsChanged;
			Assigner.TheAssigner.AssignById(prop, new NetworkFunctionId("ShowfileCommandDetails",
				AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.AudioServer));
		}

		private void OnCommandDetailsChanged(object sender, ValueEventArgs args)
		{
			var info = args as CommandDetailsValueEventArgs;
			if (info != null)
			{
				CommandType cmdType = info.CmdType;
				// True only while a UserLoad or Clear command executes; any other command or a
				// finished one clears the flag.
				var goingOn = (info.IsCmdExecuting &&
								(cmdType == CommandType.UserLoad ||
								 cmdType == CommandType.UserLoad ||
								 cmdType == CommandType.Clear));
				IsLoadOrClearInProgress = goingOn;
			}
			else
			{
				// The flag keeps its previous value when the arguments are of another type.
				PriroraAssert.Fail(string.Format("Invalid args received: got {0}, expected {1}", args, "CommandDetailsValueEventArgs"));
			}
		}
	}
}
