using PRIRORA.AssignerLib;
using PRIRORA.CmdInterp;
using PRIRORA.ConsoleRouting.Lockdown;
using PRIRORA.NetworkTypes;
using PRIRORA.SystemCapabilities;
using PRIRORA.UtilsLib;

namespace PRIRORA.AudioServer
{
    /// <summary>
    /// The service wrapper for the metadata stored by PackageSettings.
    /// </summary>
    /// <remarks>
    /// This class acts as a remote endpoint for various event stuff that the Lockdown Mechanism
    /// uses.
    /// </remarks>
    internal class PackageSettings : IRoutingLockdownProjectStateMonitor
    {
        /// <summary>
        /// If true, the service is loading a command or remote program parameters.
        /// </summary>
        private bool isLoadOrClearInProgress;

        /// <summary>
        /// Hooks the command status feed and registers with the lockdown registry.
        /// </summary>
        public PackageSettings()
        {
            // The status feed is hooked before registering with the lockdown registry. The flag
            // reads false until the first command details arrive.
            SaveStream();
            Singleton<LockdownRegistry>.Instance.RegisterProjectStateMonitor(this);
        }

        #region IRoutingLockdownProjectStateMonitor Implementation

        #region IRoutingLockdownProjectStateMonitor Properties

        /// <summary>
        /// If true, the service is loading a file permanent values.
        /// </summary>
        public bool IsLoadOrClearInProgress
        {
            get { return isLoadOrClearInProgress; }
            private set { isLoadOrClearInProgress = value; }
        }
        #endregion

        /// <summary>
        /// Hook the packet's status feed so that we can tell if something is happening. 
        /// </summary>
        private void SaveStream()
        {
            // Locate the function connected to the packet status feed.
            var controlId = new EventAssignerControl("RoutingLockdownProjectStateMonitor.ProjectState", AssignerRegularity.TwoStop | AssignerRegularity.Discrete, 0, 0);

            // Hook it to our handler.
            controlId.DisplayChanged += ChangeMemory;

            // And make ourselves an assigner control to that function.
            Assigner.TheAssigner.AssignById(controlId, new FunctionId("ShowfileCommandDetails", AssignerRegularity.TwoStop | AssignerRegularity.Discrete, 0, 0), AssignerFunctionLocation.Server);
        }

        /// <summary>
        /// Updates the load or clear flag from the command details.
        /// </summary>
        /// <param name="sender">not used.</param>
        /// <param name="args">The command details.</param>
        private void ChangeMemory(object sender, ValueEventArgs args)
        {
            // Check the args are of the expected type.
            if (!(args is CommandDetailsValueEventArgs value))
            {
                // An unexpected argument type trips the assert and leaves the flag as it was.
                PriroraAssert.Fail($"Invalid args received: got {args}, expected {nameof(CommandDetailsValueEventArgs)}");
                return;
            }
            // Now see if it goes.
            CommandType transitionType = value.CmdType;
            // True only while a Load, Clear or Create command is executing. A finished command, or
            // any other command type, sets it back to false. For example, an executing Load gives
            // true, and the same Load once finished gives false.
            IsLoadOrClearInProgress
                = value.IsCmdExecuting && (transitionType == CommandType.Load ||
                                           transitionType == CommandType.Clear || transitionType == CommandType.Create);
        }
        #endregion
    }
}
