using System;
using PRIRORA.ModalDialogLib;

namespace OverviewScreen
{
    /// <summary>
    /// This class shows and hides a dialog depending on Display and Hide methods.
    /// </summary>
    class ConfigFactoryConditionInfo : IModalDialogDisplay
    {
        #region Events

        #region DialogStatusChange event

        /// <summary>
        /// Backing delegate for the explicit event accessors; Display and Hide test it for null so
        /// nothing is raised when there are no listeners.
        /// </summary>
        private DialogStatusChangeEventHandler DialogStatusChangeEvent;

        /// <summary>
        /// Called when Display or Hide methods are called.
        /// </summary>
        public event DialogStatusChangeEventHandler DialogStatusChange
        {
            add { DialogStatusChangeEvent = (DialogStatusChangeEventHandler)Delegate.Combine(DialogStatusChangeEvent, value); }
            remove { DialogStatusChangeEvent = (DialogStatusChangeEventHandler)Delegate.Remove(DialogStatusChangeEvent, value); }
        }

        #endregion

        #region ResponseCallback event

        /// <summary>
        /// This event never gets called because this component does not send button presses.
        /// </summary>
        event EventHandler<DialogResponseDataEventArgs> IModalDialogDisplay.ResponseCallback
        {
            // Empty accessors keep no handlers, so subscribing has no effect and the event is
            // never raised.
            add { }
            remove { }
        }

        #endregion

        #endregion

        #region Display method

        /// <summary>
        /// Invokes all DialogStatusChangeEvent listeners with a copy of the given DisplayData to indicate Display.
        /// </summary>
        public void Display(DisplayData displayData)
        {
            // Listeners get a new DisplayData built from the given one, not the caller's instance.
            if (DialogStatusChangeEvent != null)
                DialogStatusChangeEvent(new DisplayData(displayData));
        }

        #endregion

        #region Hide method

        /// <summary>
        /// Calls all DialogStatusChangeEventListeners Invoke method with null DisplayData parameter to indicate Hiding.
        /// </summary>
        public void Hide()
        {
            // A null argument is how listeners tell Hide apart from Display.
            if (DialogStatusChangeEvent != null)
                DialogStatusChangeEvent(null);
        }

        #endregion
    }
}
