using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.Severity;

namespace PRIRORA.ModalDialogLib
{
    /// <summary>
    /// Base for dialog managers: keeps the requested dialogs with their response callbacks and
    /// shows one of them at a time on every display. All list changes go through Lock.
    /// </summary>
    public abstract class ModalDialogManager
    {
        private readonly IModalDialogDisplay[] fdisplays;
        private DialogData currentDialog;
        private readonly List<Tuple<DialogData, DialogResponse>> localDialogs = new List<Tuple<DialogData, DialogResponse>>();

        protected static readonly SeverityTraceSource s_trace = new SeverityTraceSource
            ("ModalDialogManager", SourceLevels.Warning);

        protected object Lock { get; private set; }
        protected ClientIdentification IdentData { get; set; }
        protected List<Tuple<DialogData, DialogResponse>> LocalDialogs => localDialogs;

        protected ModalDialogManager(IModalDialogDisplay[]
            displays)
        {
            // Lock is created before subscribing to the displays, because a response can arrive as
            // soon as the handler is attached.
            Lock = new object();
            fdisplays = displays;
            // With no displays the manager still keeps dialogs, but nothing is ever shown or
            // hidden.
            if(fdisplays == null)
                return;
            foreach(var d in fdisplays)
            {
                d.ResponseCallback += DisplayOnResponseCallback;
            }
        }

        #region Public methods

        public Guid ShowDialog(RequestData requestData)
        {
            try
            {
                // The caller's request object gets a fresh id, so the same RequestData shown twice
                // is tracked under the newest id only.
                requestData.DialogId = Guid.NewGuid();
                var newResponse = new DialogData(requestData, IdentData, DateTime.Now);
                lock (Lock)
                {
                    s_trace.TraceEvent(TraceEventType.Information, 0, "ShowDialog of type {0} with dialog title {1}, ID={2}", requestData.DialogType, requestData.TitleText, requestData.DialogId);

                    var entry = new Tuple<DialogData, DialogResponse>(newResponse, requestData.OnResponseReceived);
                    LocalDialogs.Add(entry);

                    // Update runs inside Lock, so subclasses must not wait on another thread that
                    // needs Lock.
                    try
                    {
                        Update(); // the subclass must implement this to show the dialog
                    }
                    catch
                    {
                        LocalDialogs.Remove(entry);
                        throw;
                    }
                }
                return requestData.DialogId;
            }
            catch (Exception e)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "ShowDialog: Exception {0}", e);
                // Guid.Empty means the dialog was not added; UpdateDialog and HideDialog with it
                // just log and return.
                return Guid.Empty;
            }
        }

        protected abstract void Update();

        public void UpdateDialog(Guid dialogId, float progress, string bodyText)
        {
            try
            {
                lock (Lock)
                {
                    s_trace.TraceEvent(TraceEventType.Information, 0, "UpdateDialog ID={0} progress={1}", dialogId, progress);
                    // update progress only on dialogs we've created
                    var dialog = FindDialog(dialogId);
                    if (dialog == null)
                    {
                        s_trace.TraceEvent(TraceEventType.Warning, 0, "UpdateDialog couldn't find dialog with ID {0}", dialogId);
                        return;
                    }
                    // Progress is clamped to 0..1, e.g. 1.3 becomes 1.0 and -0.2 becomes 0.0, with
                    // a warning logged.
                    if (progress > 1.0)
                    {
                        s_trace.TraceEvent(TraceEventType.Warning, 0, "UpdateDialog Id {0} progress {1} was over 1.0", dialogId, progress);
                        progress = 1.0f;
                    }
                    else if (progress < 0.0)
                    {
                        s_trace.TraceEvent(TraceEventType.Warning, 0, "UpdateDialog Id {0} progress {1} was under 0.0", dialogId, progress);
                        progress = 0.0f;
                    }
                    // This changes the stored DialogData in place; displays only see it after
                    // Update rebuilds the display data.
                    dialog.Item1.Progress = progress;
                    dialog.Item1.BodyText = bodyText;
                    Update(); // the subclass must implement this to show the dialog
                }
            }
            catch (Exception e)
            {
                s_trace.TraceEvent(TraceEventType.Error , 0, "UpdateDialog: Exception {0}", e);
            }
        }

        public void HideDialog(Guid dialogGuid)
        {
            try
            {
                lock (Lock)
                {
                    s_trace.TraceEvent(TraceEventType.Information, 0, "HideDialog ID={0}", dialogGuid);
                    var dialog = FindDialog(dialogGuid);
                    if (dialog == null)
                    {
                        s_trace.TraceEvent(TraceEventType.Information, 0, "HideDialog: Cannot find dialog for GUID {0}", dialogGuid);
                        return;
                    }
                    // Only the first match is removed, since FindDialog returns the first dialog
                    // with that id.
                    localDialogs.Remove(dialog);
                    Update(); // the subclass must implement this to show the dialog
                }
            }
            catch (Exception e)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "HideDialog: Exception {0}", e);
            }
        }

        /// <summary>
        /// Displays the highest priority dialog, or hides any displayed dialog if there is none
        /// </summary>
        protected void UpdateDisplay()
        {
            var dialog = GetCurrentDialogToDisplay();
            s_trace.TraceEvent(TraceEventType.Verbose, 0, "UpdateDisplay called: current dialog is {0}", dialog?.ToString() ?? "NULL");
            if (dialog != null)
                DisplayDialog(dialog);
            else
                HideAnyDisplayedDialog();
        }

        protected abstract DisplayData CreateDisplayData(DialogData dialogData);

        /// <summary>
        /// Subclasses must implement this method to select the highest priority dialog to display.
        /// This method should call GetHighestPriorityDialog.
        /// </summary>
        protected abstract DialogData GetCurrentDialogToDisplay();

        /// <summary>
        /// Returns a list of all the dialogs currently added to the manager
        /// </summary>
        protected List<DialogData> GetAllLocalDialogData()
        {
            lock (Lock)
            {
                // Returns copies, so callers can sort or read them without holding Lock while the
                // list changes.
                return localDialogs.Select(pair => new DialogData(pair.Item1)).ToList();
            }
        }
        #endregion

        /// <summary>
        /// Callers must hold Lock, because the list is read without locking here.
        /// </summary>
        private Tuple<DialogData, DialogResponse> FindDialog(Guid dialogId)
        {
            return localDialogs.Find(pair => pair.Item1.DialogId.Equals(dialogId));
        }

        /// <summary>
        /// Call this from the response handler task. Handles the response then removes the dialog from local dialogs.
        /// </summary>
        /// <returns>true if the response data was successfully handled.</returns>
        protected bool HandleLocalDialogResponse(DialogResponseData responseData)
        {
            try
            {
                lock (Lock)
                {
                    s_trace.TraceEvent(TraceEventType.Information, 0, "HandleDialogResponse with response data: {0}", responseData);

                    // find the dialog corresponding to this response
                    var dialog = FindDialog(responseData.DialogId);
                    if (dialog == null)
                        return false;

                    // call the callback function
                    var callback = dialog.Item2;
                    // The callback runs while Lock is held; a callback that calls back into the
                    // manager on another thread and waits would deadlock.
                    callback?.Invoke(responseData);

                    // remove all instances of the dialog (it's assumed we only add once at most)
                    HideDialog(responseData.DialogId);
                    return true;
                }

            }
            catch (Exception e)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "HandleDialogResponse: Exception {0}", e);
                return false;
            }
        }

        protected abstract void DisplayOnResponseCallback(Object sender, DialogResponseDataEventArgs data);

        protected void DisplayDialog(DialogData dialogData)
        {
            // pass the dialog data on to the (multiple) dialog windows
            if (fdisplays != null)
            {
                // currentDialog is set before displaying so that HideAnyDisplayedDialog later
                // hides this same id.
                currentDialog = dialogData;
                foreach (var d in fdisplays)
                {
                    // Each display gets its own DisplayData instance built by the subclass.
                    d.Display(CreateDisplayData(currentDialog));
                }
            }
        }

        /// <summary>
        /// Given a list of dialogs, pass back the dialog with the highest priority.
        /// </summary>
        /// <param name="dialogs"></param>
        /// <returns></returns>
        protected DialogData GetHighestPriorityDialog(IEnumerable<DialogData> dialogs)
        {
            // sorted by DialogType first then by CreationTime
            var typesSorted = SortByPriority(dialogs);
            var topPriorityDialog = typesSorted.FirstOrDefault();

            return topPriorityDialog;
        }

        private IEnumerable<DialogData> SortByPriority(IEnumerable<DialogData> dialogs)
        {
            // Higher DialogType values win, then the newest creation time, e.g. a SurfaceLock
            // beats any Progress, and of two Progress dialogs the later one is shown.
            return dialogs.OrderByDescending(dialog => dialog.DialogType)
                .ThenByDescending(dialog => dialog.CreationTime);
        }

        public abstract void ShowConfig();

        protected void HideAnyDisplayedDialog()
        {
            // If nothing was displayed there is no id to hide, so no call is made.
            if (fdisplays == null || currentDialog == null)
                return;
            foreach(var d in fdisplays)
            {
                d.Hide(currentDialog.DialogId);
            }
            currentDialog = null;
        }
    }
}
