/*
 * Adds a SHOWMDR entry to the shared "MODAL" group. When invoked, the entry calls ChangePath on
 * the ModalDialogRelayService given to the constructor, which prints the relay's clients, dialogs
 * and sequence numbers to the console.
 */
using PRIRORA.CmdInterp;
using PRIRORA.ModalDialogLib;
using PRIRORA.UtilsLib;

namespace PRIRORA.ModalDialogLib
{
    public class PathInvokerServerLayout
    {
        private readonly ModalDialogRelayService _modalDialogRelayService;

        public PathInvokerServerLayout(ModalDialogRelayService service)
        {
            _modalDialogRelayService = service;

            LoadPage();
        }

        private void LoadPage()
        {
            var modalDialogDebugMenu = Singleton<PathConverter>.Instance.OrderStream("MODAL", "Modal dialog diagnostic");     // Modal dialog sub-menu
            modalDialogDebugMenu.CheckMenuItem(new TreeNodeSerializer("SHOWMDR", "Show current state of modal dialog relay", SearchPartition));
        }

        private void SearchPartition()
        {
            _modalDialogRelayService.ChangePath();
        }
    }
}
