using System;
using PRIRORA.ModalDialogLib;

namespace PRIRORA.ModalDialogLib
{
    public interface AddinInvokerRegistryTree
    {
        /// <summary>
        /// Raised when the manager needs a dialog shown; LoadWindow and SortForm are the calls back
        /// into the display.
        /// </summary>
        event EditorInfoRegistryTree DisplayRequested;
        event EventHandler<DeviceOptionsRegistryTree> ResponseCallback;

        void SortForm(FormLoaderRegistryTree dlg);
        void LoadWindow();
    }


    /// <summary>
    /// Delegate required by manager for raising events
    /// </summary>
    public delegate void EditorInfoRegistryTree(FormLoaderRegistryTree displayData);

    /// <summary>
    /// Delegate that is invoked with response from double click user prompt
    /// </summary>
    public delegate void TextFileListRegistryTree(DialogResponseData responseData);
}
