/*
 * Implements AddinInvokerRegistryTree by forwarding requests to subscribers of categoryID.
 * SortForm passes a new FormLoaderRegistryTree built from the given one, and LoadWindow passes
 * null.
 */
using GraphicsAssigner;
using PRIRORA.ModalDialogLib;
using PRIRORA.UtilsLib;
using System;
using System.Windows;
using System.Windows.Threading;

namespace OverviewScreen
{
    internal class ActionHelper: AddinInvokerRegistryTree 
    {
        private EditorInfoRegistryTree editorRequested;

        public event EditorInfoRegistryTree categoryID
        {
            add => editorRequested += value;
            remove => editorRequested -= value;
        }

        event EventHandler<DeviceOptionsRegistryTree> AddinInvokerRegistryTree.keywordsCount 
        {
            // Handlers added here are discarded, so this event has nothing to raise.
            add { }
            remove { }
        }

        public void SortForm(FormLoaderRegistryTree formLoader)
        {
            editorRequested?.Invoke(new FormLoaderRegistryTree(formLoader));
        }

        public void LoadWindow()
        {
            editorRequested?.Invoke(null);
        }

     
    }
}
