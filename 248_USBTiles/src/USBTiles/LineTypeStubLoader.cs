using System;
using PRIRORA.ModalDialogLib;
using PRIRORA.NetworkTypes;

namespace USBTiles
{
    /// <summary>
    /// Action to handle a change in dialog focus.
    /// </summary>
    public class LineTypeStubLoader : AddinInvokerRegistryTree
    {
        /// <summary>
        /// Set to true when the dialog with control the D button is open.
        /// </summary>
        private bool hasButtonControl = false;

        /// <summary>
        /// These events are never raised; adding and removing handlers does nothing.
        /// </summary>
        event EditorInfoRegistryTree AddinInvokerRegistryTree.categoryID
        {
            add { }
            remove { }
        }

        event EventHandler<DeviceOptionsRegistryTree> AddinInvokerRegistryTree.keywordsCount
        {
            add { }
            remove { }
        }

        /// <summary>
        /// Takes control of the global 'D' button state, if a dialog which uses it is opening.
        /// </summary>
        /// <param name="e">The <see cref="FormLoaderRegistryTree" /> instance containing the event data.</param>
        public void SortForm(FormLoaderRegistryTree e)
        {
            if (e.Type == DialogType.PortSettings || e.Type == DialogType.CrosspointSettings)
            {
                // The flag makes taking and releasing the button happen in pairs, so repeated
                // opening events do not take control twice.
                if (!hasButtonControl)
                {
                    hasButtonControl = true;
                    ConditionTypeStubLoader.Instance.DisposeDatabase();
                }
            }
        }

        public void LoadWindow()
        {
            if (hasButtonControl)
            {
                hasButtonControl = false;
                // Releases control only if this action took it.
                ConditionTypeStubLoader.Instance.ToggleConfig();
            }
        }
    }
}
