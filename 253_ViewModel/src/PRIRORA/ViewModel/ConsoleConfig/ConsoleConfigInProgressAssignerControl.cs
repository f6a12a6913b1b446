using System;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.ViewModel.ConsoleConfig
{
    /// <summary>
    /// Follows the audio server's "Console Config In Progress" function: its LED is on while a
    /// console configuration is being applied (see ConsoleConfigManagerClient), and each display
    /// tells the listeners whether one is in progress.
    /// </summary>
    public class ConsoleConfigInProgressAssignerControl : EventAssignerControl
    {
        public class ConsoleConfigInProgressEventArgs : EventArgs
        {
            public ConsoleConfigInProgressEventArgs(bool inProgress)
            {
                InProgress = inProgress;
            }

            public bool InProgress { get; }
        }

        public event EventHandler<ConsoleConfigInProgressEventArgs> ConsoleConfigStatusChanged;

        public ConsoleConfigInProgressAssignerControl(string namePrefix)
            : base(namePrefix + "ConsoleConfigInProgress", AssignerRegularity.PerConsole, 0, 0)
        {
        }

        public override void Display(ValueEventArgs e)
        {
            base.Display(e);
            if (e is LedValueEventArgs ledValueEventArgs)
            {
                ConsoleConfigStatusChanged?.Invoke(this, new ConsoleConfigInProgressEventArgs(ledValueEventArgs.LedStatus != LedStatus.Off));
            }
        }
    }
}
