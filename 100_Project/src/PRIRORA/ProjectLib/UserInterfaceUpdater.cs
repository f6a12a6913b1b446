using System;
using System.Linq;
using PRIRORA.ModalDialogLib;
using PRIRORA.NetworkTypes;
using PRIRORA.StatusBarLib;
using PRIRORA.UtilsLib;

namespace PRIRORA.ProjectLib
{
    /// <summary>
    /// Tracks which modal-dialog server commands are still pending; while any remain, user input
    /// stays blocked behind one shared progress dialog and outcomes go to the status bar.
    /// </summary>
    public class UserInterfaceUpdater
    {
        private Guid? _myDialogToken;
        private EventHandler<BoolValueEventArgs> _myInputBlockStateChanged;
        private bool _valInputBlockStatus;

        /// <summary>
        ///     Event raised whenever the input block status may have changed.
        /// </summary>
        public event EventHandler<BoolValueEventArgs> InputBlockStateChanged
        {
            add
            {
                // Lock-free subscribe: keep retrying until no other thread has swapped the
                // delegate between the read and the CompareExchange, so concurrent adds are never
                // lost.
                EventHandler<BoolValueEventArgs> hVal = _myInputBlockStateChanged;
                EventHandler<BoolValueEventArgs> hOld;
                do
                {
                    hOld = hVal;
                    EventHandler<BoolValueEventArgs> hVal2 =
                        (EventHandler<BoolValueEventArgs>) Delegate.Combine(hOld, value);
                    hVal = System.Threading.Interlocked.CompareExchange(ref _myInputBlockStateChanged, hVal2, hOld);
                } while (hVal != hOld);
            }
            remove
            {
                // Same compare-and-swap retry as add; removing a handler that was never added
                // leaves the list unchanged.
                EventHandler<BoolValueEventArgs> hVal = _myInputBlockStateChanged;
                EventHandler<BoolValueEventArgs> hOld;
                do
                {
                    hOld = hVal;
                    EventHandler<BoolValueEventArgs> hVal2 =
                        (EventHandler<BoolValueEventArgs>) Delegate.Remove(hOld, value);
                    hVal = System.Threading.Interlocked.CompareExchange(ref _myInputBlockStateChanged, hVal2, hOld);
                } while (hVal != hOld);
            }
        }

        /// <summary>
        ///     Holds the ids of the commands that require input to be blocked pending their completion.
        /// </summary>
        private readonly System.Collections.Generic.HashSet<int> _myBlockReasons = new System.Collections.Generic.HashSet<int>();

        // ReSharper disable once FieldCanBeMadeReadOnly.Local
        /// <summary>
        ///     Holds the last error message that was sent to the status bar.
        /// </summary>
        private string _syncObject = "";

        /// <summary>
        ///     Get the Input Block Status.
        /// </summary>
        public bool InputBlockStatus
        {
            get { return _valInputBlockStatus; }

            private set { _valInputBlockStatus = value; }
        }

        /// <summary>
        ///     Performs updates to the user interface, like displaying modal dialogs and status bar messages as required.
        /// </summary>
        /// <param name="cmdData"></param>
        internal void DisposeGroup(ServerCommandData cmdData)
        {
            // Commands that need no dialog leave the block set and the status bar untouched.
            if (!cmdData.NeedsModalDialog)
                return;

            // Reported before the block set changes, so a finished command still produces its
            // status message even though it is about to be removed.
            ReportCommandStatus(cmdData);

            if (cmdData.State == CommandState.CommandPending)
            {
                // A set, so a repeated pending notice for one id counts once and a single finish
                // releases it.
                _myBlockReasons.Add(cmdData.Id);
            }
            else if ((cmdData.State == CommandState.CommandFinished) ||
                     (cmdData.State == CommandState.RemovedFromQueue))
            {
                // Removing an id that was never added does nothing, so stray finish notices cannot
                // unbalance the count.
                _myBlockReasons.Remove(cmdData.Id);
            }

            // Input stays blocked while any tracked command remains; with two pending, finishing
            // one keeps the dialog up.
            SetInputBlockStatus(_myBlockReasons.Count > 0);

            if (InputBlockStatus)
            {
                // One dialog is shared by all blocking commands; later updates only move its
                // progress and message.
                if (_myDialogToken.HasValue)
                {
                    // The dialog takes a fraction, so 45 percent becomes 0.45.
                    Singleton<ModalDialog>.Instance.DialogManager.UpdateDialog(_myDialogToken.Value,
                                                                    cmdData.CompletionPercent/100f,
                                                                    cmdData.LastMessage);
                }
                else
                {
                    // Display a new modal dialog
                    string dlgTitle = "Showfile " + cmdData.CmdType.ToDescription();
                    string dlgMessage = cmdData.LastMessage;
                    // The returned token must be kept; it is the only handle used to update or
                    // hide this dialog.
                    _myDialogToken = Singleton<ModalDialog>.Instance.DialogManager.ShowDialog(
                        new RequestData(
                            DialogType.Progress,
                            dlgTitle,
                            dlgMessage,
                            cmdData.TargetClientDetails.Select(d => d.Type).ToList()));
                }
            }
            else
            {
                // Clearing the token after hiding lets the next blocking command open a fresh
                // dialog.
                if (_myDialogToken.HasValue)
                {
                    Singleton<ModalDialog>.Instance.DialogManager.HideDialog(_myDialogToken.Value);
                    _myDialogToken = null;
                }
            }
        }

        /// <summary>
        ///     Report a successful finish or a new error of the given command to the status bar.
        /// </summary>
        /// <param name="cmdData"></param>
        private void ReportCommandStatus(ServerCommandData cmdData)
        {
            // If the command is really done, send "OK" message
            if (cmdData.State == CommandState.CommandFinished &&
                cmdData.ExecPhase == WorkPhase.MainWorkPhase &&
                cmdData.ExecStatus == WorkStatus.Finished)
            {
                StatusBar.SendMessage(new MsgEventArgs(
                                          cmdData.CommandDescription + " Finished OK",
                                          NetworkTypes.MsgAssignerArgs.StatusMessageDuration.Standard));
            }
            else if (cmdData.ErrorMessage != _syncObject && !string.IsNullOrWhiteSpace(cmdData.ErrorMessage))
            {
                // The same error text is sent only once in a row; a repeat is dropped until a
                // different error arrives.
                _syncObject = cmdData.ErrorMessage;
                StatusBar.SendErrorMessage(new ErrorMsgEventArgs(
                                               _syncObject,
                                               NetworkTypes.MsgAssignerArgs.StatusMessageDuration.Standard));
            }
        }

        /// <summary>
        ///     Set input block status.
        /// </summary>
        /// <param name="inputBlockStatus"></param>
        private void SetInputBlockStatus(bool inputBlockStatus)
        {
            // The event fires only on a real transition, not on every command update.
            if (InputBlockStatus != inputBlockStatus)
            {
                InputBlockStatus = inputBlockStatus;

                // Notify any interested parties of the change.
                _myInputBlockStateChanged?.Invoke(this, BoolValueEventArgs.GetBoolValueEventArgs(inputBlockStatus));
            }
        }
    }
}
