using System;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner.Versioning;

namespace PRIRORA.ViewModel.Versioning
{
    /// <summary>
    /// Update trigger of one component: sends the update request to its function, passes the
    /// progress the function shows to the updater's progress handler, and keeps the function's
    /// input validity.
    /// </summary>
    public class DoUpdateAssignerControl : AssignerControl
    {
        private readonly Updater updater;

        private InputValidity inputValidity = InputValidity.InputValidUnknown;

        public DoUpdateAssignerControl(string name, int index, Updater updater)
            : base(name, AssignerRegularity.PerConsole, 0, index)
        {
            this.updater = updater;
        }

        /// <summary>
        /// Raised when the function's input validity changes.
        /// </summary>
        public event EventHandler InputValidityChanged;

        public InputValidity InputValidity
        {
            get { return inputValidity; }
            private set
            {
                if (inputValidity != value)
                {
                    inputValidity = value;
                    InputValidityChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public override void Display(ValueEventArgs e)
        {
            var progressArgs = e as ProgressPopupValueEventArgs;
            if (progressArgs != null)
            {
                updater.ProgressHandler?.HandleProgress(progressArgs);
            }
        }

        public override void Prepare(PrepareEventArgs e)
        {
            if (e != null)
            {
                InputValidity = e.InputValid;
            }
        }
    }
}
