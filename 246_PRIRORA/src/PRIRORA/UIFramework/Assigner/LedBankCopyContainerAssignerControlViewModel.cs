using System;
using PRIRORA.NetworkTypes;

namespace PRIRORA.UIFramework.Assigner
{
    /// <summary>
    /// This Assigner is for communication between a controller and a LED segment container where the LED state, when OFF, means the current bank image has no unique configurations and when SET means the current bank image has unique configurations.
    /// </summary>
    public class LedBankCopyContainerAssignerControlViewModel : AssignerControlViewModel
    {
        #region Members
        private Boolean mIsBankContainerSet;
        #endregion

        /// <summary>
        /// Default Constructor.
        /// </summary>
        public LedBankCopyContainerAssignerControlViewModel()
        {
        }

        /// <summary>
        /// This property determines if the current bank image has unique configurations.
        /// </summary>
        public Boolean IsBankContainerSet
        {
            get { return mIsBankContainerSet; }
            private set
            {
                mIsBankContainerSet = value;
                // The property name string must match IsBankContainerSet exactly or bound LED
                // views will not refresh.
                OnPropertyChanged("IsBankContainerSet");
            }
        }

        /// <summary>
        /// This is used by the base class to receive and handle the state of this control.
        /// </summary>
        /// <param name="args"> This is the arguments received from the controller.</param>
        protected override void HandleDisplay(ValueEventArgs args)
        {
            var ledArgs = args as LedValueEventArgs;
            // Arguments of any other type are ignored and leave the flag and event untouched.
            if (ledArgs != null)
            {
                // Any status other than On counts as not set, so the flag is true only for
                // LedStatus.On.
                IsBankContainerSet = ledArgs.LedStatus == LedStatus.On;
                // The event fires on every LED message, even when the flag value did not change,
                // and after the property has already been updated so handlers read the new state.
                OnBankContainerSet(ledArgs);
            }
        }

        /// <summary>
        /// This method is used to request the controller set the Bank image container.
        /// </summary>
        /// <param name="container"> This contains the id and all the commands for the current bank</param>
        public void RequestSetBankContainer(BankCopyContainer container)
        {
            // With no controller attached the request is dropped silently and nothing is sent.
            if (EventAssignerControl is null)
                return;

            EventAssignerControl.Send(new BankCopyContainerValueEventArgs(container));
        }

        /// <summary>
        /// This occurs when the image container is set on the controller.
        /// </summary>
        public event EventHandler BankContainerSet;

        /// <summary>
        /// Raises the BankContainerSet event.
        /// </summary>
        protected virtual void OnBankContainerSet(LedValueEventArgs args)
        {
            // The LED arguments are passed as the event's EventArgs, so handlers can cast back to
            // LedValueEventArgs.
            BankContainerSet?.Invoke(this, args);
        }
    }
}
