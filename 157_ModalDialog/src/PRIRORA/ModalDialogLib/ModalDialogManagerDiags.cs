/*
 * Console diagnostic commands for exercising a ModalDialogManager. The constructor registers them
 * under the MODAL command level, so creating an instance is enough to make them available. Each
 * NEW command builds a RequestData and hands it to ShowDialog, which stamps it with a fresh
 * DialogId. Prompt-style requests are then watched by a background task that prints the response,
 * while the progress request is driven by a task that advances it and finally hides it. HIDE and
 * SHOWMDM forward straight to the manager.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using PRIRORA.CmdInterp;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.ModalDialogLib
{
    public class ModalDialogManagerDiags
    {
        private readonly ModalDialogManager mdm;
        /// <summary>
        /// Fixed body text for the prompt and password requests created here, so test dialogs are
        /// easy to recognise.
        /// </summary>
        private const string TestText = "Dialogue test text ABCDEF 1234567890";
        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("ModalDialogManagerDiags");

        public ModalDialogManagerDiags(ModalDialogManager mdm)
        {
            this.mdm = mdm;
            RegisterCommands();
        }

        private void RegisterCommands()
        {
            // Reuses the MODAL level if it already exists, otherwise creates it, before adding the
            // six commands.
            var modalCmdLevel = Interp.Instance.FindOrAddLevel("MODAL", "Modal dialog diagnostic");
            modalCmdLevel.AddCmd(new Cmd("SHOWMDM", "Show current state of modal dialog manager", ShowMdm));
            modalCmdLevel.AddCmd(new Cmd("NEWPROG", "New progress dialog", NewProgress,
                new MandatoryArgument("title", "title of dialog")));
            modalCmdLevel.AddCmd(new Cmd("NEWPWD", "New password dialog", NewPassword,
                new MandatoryArgument("title", "title of dialog")));
            modalCmdLevel.AddCmd(new Cmd("NEWOK", "New OK dialog", NewOk,
                new MandatoryArgument("title", "title of dialog"), new MandatoryArgument("type", "button type")));
            modalCmdLevel.AddCmd(new Cmd("NEWLOCK", "new surface lock window", CreateLockScreen));
            modalCmdLevel.AddCmd(new Cmd("HIDE", "Hide a current dialog", Hide,
                new MandatoryArgument("guid", "GUID of dialog")));
        }

        private void CreateLockScreen()
        {
            // SurfaceLock is second-highest in DialogType order, and the manager sorts by type
            // descending, so this request covers any open progress, prompt or password dialog;
            // only BlockingOperation outranks it.
            var request = new RequestData(DialogType.SurfaceLock, "Surface Lock", "Surface Lock", NetworkDisplayScope.LocalNetworkGroup, RequestData.AllAppComponents());
            mdm.ShowDialog(request);
            RunAction(request);
        }

        private void NewPassword(UserArgumentValues values)
        {
            string title = "";
            values.GetValueForArgument("title", out title);

            var request = new RequestData(DialogType.PasswordPrompt, title, TestText);
            mdm.ShowDialog(request);
            RunAction(request);
        }

        private void NewOk(UserArgumentValues values)
        {
            string title = "";
            UserPromptButtonType type;
            values.GetValueForArgument("title", out title);
            values.GetEnumValueForArgument<UserPromptButtonType>("type", out type);

            // ButtonType is set before ShowDialog, which builds the manager's DialogData from this
            // request.
            var request = new RequestData(DialogType.UserPrompt, title, TestText) {ButtonType = type};
            mdm.ShowDialog(request);
            RunAction(request);
        }

        private void Hide(UserArgumentValues values)
        {
            string guidString = "";
            values.GetValueForArgument("guid", out guidString);
            Guid guid;
            // A malformed GUID stops here; a well-formed but unknown one reaches HideDialog, which
            // only logs it and returns.
            if (!Guid.TryParse(guidString, out guid))
            {
                Console.WriteLine("Bad GUID string.");
                return;
            }
            mdm.HideDialog(guid);
        }

        private void ShowMdm()
        {
            mdm.ShowConfig();
        }

        private void NewProgress(UserArgumentValues values)
        {
            string title = "";
            values.GetValueForArgument("title", out title);

            // The title doubles as the body text, but each progress update replaces the body with
            // its own text.
            var request = new RequestData(DialogType.Progress, title, title);
            // If ShowDialog fails it returns Guid.Empty; the updates and the hide that follow then
            // find no dialog and are only logged by the manager.
            var guid = mdm.ShowDialog(request);
            StartUpdatingProgress(guid);
        }

        private void StartUpdatingProgress(Guid guid)
        {
            Task.Run(() =>
            {
                try
                {
                    ThreadManager.AddAndSetDebugName("DoProgressUpdate");
                    float progress = 0.0f;
                    // Progress climbs by 0.05 every 400 ms, roughly twenty steps or eight seconds;
                    // UpdateDialog clamps any value outside 0 to 1.
                    while (progress < 1.0)
                    {
                        mdm.UpdateDialog(guid, progress, "Modal Dialogue test with progress bar");
                        progress += 0.05f;
                        Thread.Sleep(400);
                    }
                    // Removes the dialog once the loop ends, letting the manager show the next
                    // highest-priority dialog or hide the display.
                    mdm.HideDialog(guid);
                }
                catch (Exception e)
                {
                    s_trace.TraceEvent(TraceEventType.Error, 0, "DoProgressUpdate: {0}", e);
                }
                finally
                {
                    ThreadManager.ClearDebugName();
                }
            });
        }

        private void RunAction(RequestData request)
        {
            // Waiting happens off the command thread so the console stays usable while a prompt is
            // open.
            Task.Run(() =>
            {
                try
                {
                    ThreadManager.AddAndSetDebugName("WaitForResponse");
                    // Runs after ShowDialog, so the request already holds the DialogId assigned
                    // there.
                    if (request.WaitForResponseData(-1))
                        Console.WriteLine("Received response of {0} for {1}", request.Response, request);
                    else
                        Console.WriteLine("Request timed out waiting for response");
                }
                catch (Exception e)
                {
                    s_trace.TraceEvent(TraceEventType.Error, 0, "WaitForResponse: {0}", e);
                }
                finally
                {
                    ThreadManager.ClearDebugName();
                }
            });
        }
    }
}
