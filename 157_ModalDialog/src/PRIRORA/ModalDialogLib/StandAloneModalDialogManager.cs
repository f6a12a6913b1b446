/*
 * Manager variant that resolves dialogs within one process. Every state change calls Update, which
 * immediately picks the dialog to show: the highest DialogType, and among equal types the newest,
 * taken from copies of the local list. Responses from any display go to HandleLocalDialogResponse,
 * which runs the request's callback and then hides that dialog, triggering another redraw.
 */
using System;
using System.Diagnostics;
using System.Threading;
using PRIRORA.Severity;

namespace PRIRORA.ModalDialogLib
{
    public class StandAloneModalDialogManager : ModalDialogManager
    {
        public StandAloneModalDialogManager(IModalDialogDisplay[] displays) : base(displays)
        {
            // This identity is stored in every DialogData that ShowDialog creates from here on.
            IdentData = new ClientIdentification(NetworkTypes.ComponentType.UnSet, "abc123");
        }

        /// <summary>
        /// Call this whenever the dialog box state is modified
        /// </summary>
        protected override void Update()
        {
            UpdateDisplay();
        }

        /// <summary>
        /// Given a list of dialogs, find the highest priority, and pass back the data for that dialog
        /// </summary>
        /// <returns></returns>
        protected override DialogData GetCurrentDialogToDisplay()
        {
            // Update runs inside the base class's lock and GetAllLocalDialogData takes the same
            // lock again; C# lock is reentrant on one thread, so this does not deadlock.
            var highestPriorityDialog = GetHighestPriorityDialog(GetAllLocalDialogData());
            s_trace.TraceEvent(TraceEventType.Information, 0, "GetCurrentDialogToDisplay returns dialog {0}",
                highestPriorityDialog == null ? "NULL" : highestPriorityDialog.ToString());
            return highestPriorityDialog;
        }

        protected override DisplayData CreateDisplayData(DialogData dialogData)
        {
                return new DisplayData(dialogData);
        }

        protected override void DisplayOnResponseCallback(Object sender, DialogResponseDataEventArgs data)
        {
            s_trace.TraceEvent(TraceEventType.Information, 0,
                $"DisplayOnResponseCallback with type {data.ResponseData.Type} from {data.ResponseData.DialogId}");
            // The bool result is ignored, so a response for an unknown DialogId simply does
            // nothing.
            HandleLocalDialogResponse(data.ResponseData);
        }

        public override void ShowConfig()
        {
            lock (Lock)
            {
                Console.WriteLine("{0} Local dialogs:", LocalDialogs.Count);
                foreach (var pair in LocalDialogs)
                {
                    Console.WriteLine("LOCAL: {0} {1}", pair.Item1, pair.Item2);
                }
            }
        }
    }
}
