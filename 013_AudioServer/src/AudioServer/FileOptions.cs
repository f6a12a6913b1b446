/*
 * Tracks whether a showfile Read, Clear or Dump command is executing, so the routing lockdown
 * registry can ask IsLoadOrClearInProgress before changing routes. The constructor binds an event
 * control to the module's ShowfileCommandDetails function and then registers this object with the
 * LockdownRegistry. Each DisplayChanged event recomputes the flag from scratch.
 */
using PRIRORA.AudioServer.PathLib;
using PRIRORA.AssignerLib;
using PRIRORA.ConsoleRouting.Lockdown;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace AudioServer
{
    /// <summary>
    /// Monitors the showfile command state. Specifically, if a Read or Clear operation is underway so that the routing table can be locked.
    /// </summary>
    internal class FileOptions : IRoutingLockdownProjectStateMonitor
    {
        /// <summary>
        /// Only OnCommandDetailsChanged writes this flag.
        /// </summary>
        private bool loadOrClearInProgress;

        public FileOptions()
        {
            AssignProjectStateControl();
            Singleton<LockdownRegistry>.Instance.RegisterProjectStateMonitor(this);
        }

        // IRoutingLockdownProjectStateMonitor implementation
        public bool IsLoadOrClearInProgress {
            get { return loadOrClearInProgress; }
            private set { loadOrClearInProgress = value; }
        }
        
        private void AssignProjectStateControl()
        {
            var commandDetailsControlInfo = new EventAssignerControl("RoutingLockdownProjectStateMonitor.ProjectState", AssignerRegularity.System, 0, 0);
            commandDetailsControlInfo.DisplayChanged += OnCommandDetailsChanged;
            Assigner.TheAssigner.AssignById(commandDetailsControlInfo, new NetworkFunctionId("ShowfileCommandDetails", AssignerRegularity.System, 0, 0, AssignerFunctionLocation.MODULE));
        }

        private void OnCommandDetailsChanged(object sender, ValueEventArgs e)
        {
            if (e is CommandDetailsValueEventArgs commandDetailsValueEventArgs)
            {
                var cmdType = commandDetailsValueEventArgs.CmdType;
                // Dump counts as well as Read and Clear; once IsCmdExecuting goes false the flag
                // clears, whatever the command type.
                var onLoadOrClearing = commandDetailsValueEventArgs.IsCmdExecuting && (cmdType == CommandType.Read || cmdType == CommandType.Clear || cmdType == CommandType.Dump);

                IsLoadOrClearInProgress = onLoadOrClearing;

            }
            else
            {
                // The flag keeps its previous value when the event carries any other argument
                // type.
                PriroraAssert.Fail(string.Format("Invalid args received: got {0}, expected {1}", e, nameof(CommandDetailsValueEventArgs)));
            }

        }
        // End IRoutingLockdownProjectStateMonitor implementation
    }

}
