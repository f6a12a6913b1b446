/*
 * Adapts modal dialog requests into a single status event. Display raises DialogStatusChange with
 * a new DisplayData built from the one passed in. Hide raises it with null, whatever id is given,
 * so subscribers read null as "no dialog showing". Handlers added to the response callback are
 * discarded.
 */
using System;
using PRIRORA.ModalDialogLib;
using PRIRORA.NetworkTypes;

namespace OverviewScreen
{
    /// <summary>
    ///     Forward modal dialog display requests to the dialog status subscribers.
    /// </summary>
    internal class PageDirectoryManager : IModalDialogDisplay
    {
        #region IModalDialogDisplay Members

        #region Constructors

        public PageDirectoryManager()
        {
        }

        #endregion
        public event DialogStatusChangeEventHandler DialogStatusChange;

        event EventHandler<DialogResponseDataEventArgs> IModalDialogDisplay.ResponseCallback
        {
            add { }
            remove { }
        }

        public void Display(DisplayData displayData)
        {
            DialogStatusChange?.Invoke(new DisplayData(displayData));
        }

        public void Hide(Guid id)
        {
            DialogStatusChange?.Invoke(null);
        }

        #endregion
    }
}
