/*
 * Adapts modal dialog requests to the shared ConnectionTokenPaneSite. Display calls EditConnection
 * only for Panel dialogs, and Hide always calls DisableEmulator. Both interface events have empty
 * accessors, so subscribers are discarded and nothing is raised.
 */
using System;
using PRIRORA.NetworkTypes.DirectData;
using PRIRORA.TalbeVik.ModalDialog;
using PRIRORA.UtilsLib;

namespace USBTiles
{
    internal class TemplateStreamPaneSite : IModalDialogDisplay
    {
        #region IModalDialogDisplay Members

        event DialogWindowStatus IModalDialogDisplay.DialogWindowStatusChange
        {
            add { }
            remove { }
        }

        event EventHandler<DialogResponseDataEventArgs> IModalDialogDisplay.ResponseCallback
        {
            add { }
            remove { }
        }

        public void Display(DisplayData displayData)
        {
            // Dialog types other than Panel are ignored.
            if (displayData.Type == DialogType.Panel)
                Singleton<ConnectionTokenPaneSite>.Instance.EditConnection();
        }

        public void Hide()
        {
            Singleton<ConnectionTokenPaneSite>.Instance.DisableEmulator();
        }

        #endregion

    }
}
