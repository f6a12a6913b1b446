/*
 * Turns modal dialog show and hide requests into DialogStatusChange events: Display raises it with
 * a new DisplayData built from the request, and Hide raises it with null, which listeners read as
 * "no dialog".
 */
using System;
using PRIRORA.ModalDialogLib;
using PRIRORA.ModalDialogLib.Network;
using PRIRORA.NetworkTypes;

namespace OverviewScreen
{
    class OptionsScopeEditorSerializer : IModalDialogDisplay
    {

        public OptionsScopeEditorSerializer()
        {
        }

        public event DialogStatusChangeEventHandler DialogStatusChange;

        /// <summary>
        /// Handlers added here are discarded, so no responses are ever raised through this display.
        /// </summary>
        event EventHandler<DialogResponseDataEventArgs> IModalDialogDisplay.ResponseCallback
        {
            add { }
            remove { }
        }

        public void Display(DisplayData displayData)
        {
            if (DialogStatusChange != null)
            {
                DialogStatusChange(new DisplayData(displayData));
            }
        }

        public void Hide(Guid id)
        {
            if (DialogStatusChange != null)
            {
                DialogStatusChange(null);
            }
        }

    }
}
