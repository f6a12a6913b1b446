using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.ViewModel.ConsoleConfig
{
    /// <summary>
    /// The client side of the console configuration manager: a program's one link to the audio
    /// server's "Console Config In Progress" function, which tells the console (and the project
    /// server's config monitor) that a console configuration is being applied. SignalStart presses
    /// it as an apply begins, SignalEnd releases it when the apply ends: once the apply's progress
    /// (SetApplyProgress) has every sent value answered, so the console hears of the end after the
    /// last change.
    /// </summary>
    public class ConsoleConfigManagerClient : Singleton<ConsoleConfigManagerClient>
    {
        private EventAssignerControl configInProgressControl;
        private ApplyProgress applyProgress;

        /// <summary>
        /// Assigns the client's control to the audio server's function; a start that calls it again
        /// keeps the control it has.
        /// </summary>
        public void Initialise()
        {
            if (configInProgressControl != null)
                return;
            configInProgressControl = new EventAssignerControl("ConsoleConfigManagerClient", AssignerRegularity.PerConsole, 0, 0);
            Assigner.TheAssigner.AssignById(configInProgressControl,
                new FunctionId("Console Config In Progress", AssignerRegularity.PerConsole, 0, 0),
                AssignerFunctionLocation.AudioServer);
        }

        /// <summary>A console configuration apply begins.</summary>
        public void SignalStart()
        {
            configInProgressControl?.Send(SwitchValueEventArgs.Press);
        }

        /// <summary>The progress whose answers an apply's end waits for.</summary>
        public void SetApplyProgress(ApplyProgress progress)
        {
            applyProgress = progress;
        }

        /// <summary>The apply begun by SignalStart has ended.</summary>
        public void SignalEnd()
        {
            if (applyProgress != null && applyProgress.NeedToNotifyReply())
            {
                applyProgress.MeasureProgress += ReleaseOnComplete;
                return;
            }
            configInProgressControl?.Send(SwitchValueEventArgs.Release);
        }

        private void ReleaseOnComplete(object sender, ApplyProgressEventArgs e)
        {
            if (!e.Complete)
                return;
            ((ApplyProgress)sender).MeasureProgress -= ReleaseOnComplete;
            configInProgressControl?.Send(SwitchValueEventArgs.Release);
        }
    }
}
