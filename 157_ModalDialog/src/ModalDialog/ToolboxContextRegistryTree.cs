using System;
using PRIRORA.ModalDialogLib;


namespace PRIRORA.ModalDialogLib
{
    /// <summary>
    /// Contract for a dialog window that is updated, opened and closed, and that reports replies
    /// through ResponseCallback.
    /// </summary>
    public interface ToolboxContextRegistryTree
    {
        event EventHandler<DeviceOptionsRegistryTree> ResponseCallback;
        void UpdateDialog(FormLoaderRegistryTree data);
        bool? OpenDialog();
        void CloseDialog();
    }
}
