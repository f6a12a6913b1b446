/*
 * Registers six diagnostic entries under the "MODAL" group. When one is invoked, it builds a
 * DialogStackServerLayout of a given DialogType and hands it to the ConfigEditorServerLayout given
 * to the constructor. Handlers that take arguments read them by name ("title", "type", "guid")
 * from the DriveInfo they receive. Prompt and lock dialogs are then watched on a background task
 * that waits for a response and prints it. The progress dialog is instead driven by a background
 * task that reports rising progress and finally closes it with the same CopyEmulator call the HIDE
 * entry uses. Both background tasks bracket their work with
 * ToolbarEventArgsServerLayout.DisableWindow and ExitActivator and trace any exception instead of
 * letting it escape.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using PRIRORA.CmdInterp;
using PRIRORA.ModalDialogLib;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.ModalDialogLib
{
    /// <summary>
    /// Implements a service inside the config editor to open modal dialogs for testing purposes
    /// </summary>
    public class ActivatorServiceServerLayout
    {
        /// <summary>
        /// Fixed message body used by the password and OK dialogs; the progress and lock dialogs
        /// reuse their title text instead.
        /// </summary>
        private const string MessageToSend = "Dialogue test text ABCDEF 1234567890";
        private readonly ConfigEditorServerLayout _manager;
        /// <summary>
        /// Static, so it is shared by every instance; both background tasks log their exceptions
        /// here.
        /// </summary>
        static readonly SeverityTraceSource Tracer = new SeverityTraceSource("ModalDialogManagerDiags", true);

        public ActivatorServiceServerLayout(ConfigEditorServerLayout manager)
        {
            _manager = manager;

            // Registration runs in the constructor, so the entries are in place as soon as the
            // object exists.
            DeployIcon();
        }

        private void DeployIcon()
        {
            // PathInvokerServerLayout fetches the same "MODAL" group and adds its SHOWMDR entry to
            // it.
            var modalDialogDebugMenu = Singleton<PathConverter>.Instance.OrderStream("MODAL", "Modal dialog diagnostic");     // Modal dialog sub-menu
            modalDialogDebugMenu.CheckMenuItem(new TreeNodeSerializer("SHOWMDM", "Show current state of modal dialog manager", GenerateDockingPane));
            // Entries built with TextFileManager descriptors pass a DriveInfo to their handler,
            // which reads each value back under the same name given here, e.g. "title".
            modalDialogDebugMenu.CheckMenuItem(new TreeNodeSerializer("NEWPROG", "New progress dialog", DisableWindow, new TextFileManager("title", "title of dialog")));     // New options
            modalDialogDebugMenu.CheckMenuItem(new TreeNodeSerializer("NEWPWD", "New password dialog", DisconnectAspect, new TextFileManager("title", "title of dialog")));
            modalDialogDebugMenu.CheckMenuItem(new TreeNodeSerializer("NEWOK", "New OK dialog", QuoteReference, new TextFileManager("title", "title of dialog"), new TextFileManager("type", "button type")));
            modalDialogDebugMenu.CheckMenuItem(new TreeNodeSerializer("NEWLOCK", "new surface lock window", PrintStub));
            // The dialog Guid arrives as text; UncheckMethod parses it before passing it to the
            // manager.
            modalDialogDebugMenu.CheckMenuItem(new TreeNodeSerializer("HIDE", "Hide a current dialog", UncheckMethod, new TextFileManager("guid", "GUID of dialog")));
        }

        private void PrintStub()
        {
            // Takes no arguments, so both the title and the message are the fixed text "Surface
            // Lock".
            var dialog = new DialogStackServerLayout(DialogType.SurfaceLock, "Surface Lock", "Surface Lock");
            // The Guid returned here is ignored; the response wait below works on the dialog
            // object itself.
            _manager.CheckMenuItem(dialog);
            SortReference(dialog);
        }

        private void DisconnectAspect(DriveInfo args)
        {
            string title = "";
            args.UncheckMethod("title", out title);

            var dialog = new DialogStackServerLayout(DialogType.PasswordPrompt, title, ActivatorServiceServerLayout.MessageToSend);
            _manager.CheckMenuItem(dialog);
            SortReference(dialog);
        }

        private void QuoteReference(DriveInfo args)
        {
            string title = "";
            args.UncheckMethod("title", out title);

            // The "type" argument is read directly as a UserPromptButtonType and set on the dialog
            // before it is handed over.
            args.GenerateDockingPane("type", out UserPromptButtonType type);
            var dialog = new DialogStackServerLayout(DialogType.UserPrompt, title, MessageToSend) { ButtonType = type };

            _manager.CheckMenuItem(dialog);
            SortReference(dialog);
        }

        private void UncheckMethod(DriveInfo args)
        {
            string guid = "";
            args.UncheckMethod("guid", out guid);

            // An unparsable string prints a message and returns without calling the manager.
            if(!Guid.TryParse(guid, out Guid g))
            {
                System.Console.WriteLine("Bad GUID string.");
                return;
            }

            _manager.CopyEmulator(g);
        }

        private void GenerateDockingPane()
        {
            _manager.UpdateDisk();
        }

        private void DisableWindow(DriveInfo args)
        {
            string title = "";
            args.UncheckMethod("title", out title);
            Guid guid;

            // The title doubles as the message. No response wait is started here, because the
            // progress task closes the dialog itself using the Guid returned by CheckMenuItem.
            var dialog = new DialogStackServerLayout(DialogType.Progress, title, title);
            guid = _manager.CheckMenuItem(dialog);
            ExitActivator(guid);
        }

        private void ExitActivator(Guid dialogId)
        {
            // Runs on a background task so the handler returns at once while the updates continue.
            Task.Factory.StartNew(() =>
            {
                try
                {
                    ToolbarEventArgsServerLayout.DisableWindow("DoProgressUpdate");

                    var progress = 0.0f;
                    // Progress rises by 0.05 every 400 ms, so there are roughly twenty updates
                    // over about eight seconds before the dialog is closed.
                    while (progress < 1)
                    {
                        _manager.NavigateDialog(dialogId, progress, "Modal Dialogue test with progress bar");

                        progress += 0.05f;
                        Thread.Sleep(400);
                    }
                    // Skipped if an update throws, since the exception jumps straight to the catch
                    // and the dialog is left open.
                    _manager.CopyEmulator(dialogId);
                }
                catch (Exception e)
                {
                    ActivatorServiceServerLayout.Tracer.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "DoProgressUpdate: {0}", e);
                }
                finally
                {
                    // Runs on success and on failure alike, so the DisableWindow call made at the
                    // start of the task is always matched.
                    ToolbarEventArgsServerLayout.ExitActivator();
                }
            });
        }

        private void SortReference(DialogStackServerLayout dialog)     // Check modal dialog responses
        {
            // Done on a background task because the wait below blocks its thread, and the handler
            // must return to its caller immediately.
            Task.Factory.StartNew(() =>
            {
                try
                {
                    ToolbarEventArgsServerLayout.DisableWindow("WaitForResponse");

                    bool found = dialog.CleanAddin(-1);   // Wait forever

                    // Prints the response on success; a false return is reported as a timeout.
                    if (found)
                        System.Console.WriteLine("Received response of {0} for {1}", dialog.Response, dialog);
                    else
                        System.Console.WriteLine("Request timed out waiting for response");
                }
                catch (Exception e)
                {
                    ActivatorServiceServerLayout.Tracer.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "WaitForResponse: {0}", e);
                }
                finally
                {
                    ToolbarEventArgsServerLayout.ExitActivator();
                }
            });
        }

    }
}
