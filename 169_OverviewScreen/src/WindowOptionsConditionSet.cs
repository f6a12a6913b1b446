/*
 * Acts as a modal dialog display that shows nothing itself. Display raises DialogStatusChange with
 * a new DisplayData built from the given one, and Hide raises it with null, which listeners read
 * as no dialog shown.
 */
using System;
using PRIRORA.ModalDialogLib;

namespace OverviewScreen
{
    /// <summary>
    /// This class converts modal dialog messages into status change events.
    /// </summary>
    internal class WindowOptionsConditionSet : IModalDialogDisplay
    {
        #region -
        #region Events
        public event DialogStatusChangeEventHandler DialogStatusChange;

        /// <summary>
        /// Handlers added or removed are discarded, so this display never raises response
        /// callbacks.
        /// </summary>
        event EventHandler<DialogResponseDataEventArgs> IModalDialogDisplay.ResponseCallback    
        {
            add{}
            remove { }
        }
        #endregion
        #endregion

        #region Public methods

        #region IModalDialogDisplay implementation        
        public void Display(DisplayData displayData)
        {
            DialogStatusChange?.Invoke(new DisplayData(displayData));
        }

        public void Hide(Guid id)
        {
            DialogStatusChange?.Invoke(null);
        }
        #endregion
        #endregion
    }
}
