/*
 * Supplies a concrete dialog manager on top of StoreAttributeRegistryTree. It gives itself a new
 * client identity and wraps each DialogData in a FormLoaderRegistryTree for display. It picks the
 * next dialog with PublishDockingPane over ListMemory and passes incoming responses on to
 * DeleteToolbox, tracing both steps. It can also print the SelectMenu entries to the console.
 */
#define TRACE

using System;
using System.Diagnostics;
using System.Linq;
using PRIRORA.ModalDialogLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.ModalDialogLib
{
    public class BuilderSiteRegistryTree : StoreAttributeRegistryTree
    {
        public BuilderSiteRegistryTree(AddinInvokerRegistryTree comInterp)
            : base(comInterp)
        {
            // Guid.NewGuid gives each manager instance its own identity, even though the component
            // type and the "0" string are fixed.
            IdentData = new ClientIdentification(ComponentType.ModalDialogManager, "0", Guid.NewGuid());

        }

        protected override void ResolveDockingPane()
        {
            AttachConfig();
        }

        protected override DialogData HideMethod()
        {
            // next prioritised dialog to show
            var dialog = PublishDockingPane(ListMemory());

            urlList.TraceEvent(TraceEventType.Information, 0, "GetCurrentDialogToDisplay returns dialog {0}",
                                dialog == null ? "NULL" : dialog.ToString());

            return dialog;
        }

        protected override FormLoaderRegistryTree CheckMenuItem(DialogData data)
        {
            return new FormLoaderRegistryTree(data);
        }

        protected override void ExtractBuilder(object sender, DeviceOptionsRegistryTree drr)
        {
            urlList.TraceEvent(TraceEventType.Information, 0, "DisplayOnResponseCallback with type {0} from {1}",
                                drr.ResponseData.Type, drr.ResponseData.DialogId);

            DeleteToolbox(drr.ResponseData);
        }


        public override void DisposeDirectory()
        {
            // The loop runs under Lock, so writers that also take Lock cannot change SelectMenu
            // while it is printed.
            lock (Lock)
            {
                Console.WriteLine("{0} Local dialogs:", SelectMenu.Count);
                foreach (var dlg in SelectMenu)
                {
                    Console.WriteLine("LOCAL: {0} {1}", dlg.Item1, dlg.Item2);
                }
            }
        }
    }
}
