/*
 * Registers console diagnostic commands under a "MODAL" group to create, list and hide dialogs on
 * a StoreAttributeRegistryTree controller. Each create command builds an
 * AssistantTableRegistryTree and hands it to DisposeTemplate. It then starts a background task:
 * for progress dialogs the task pushes progress updates and closes the dialog, and for the others
 * it waits for the reply and prints it. Task failures are traced, not rethrown, and each task
 * brackets its work with SplitStore and DisconnectDialog.
 */
#define TRACE

using PRIRORA.CmdInterp;
using PRIRORA;
using PRIRORA.ModalDialogLib;
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using PRIRORA.UtilsLib;
namespace PRIRORA.ModalDialogLib
{
    public class ConfigConverterRegistryTree
    {
        //----------------------------------------------------------------------------------------------
        /// <summary>
        /// Ctr that registers commands to use for controlling dialog service
        /// </summary>
        public ConfigConverterRegistryTree(StoreAttributeRegistryTree controller)
        {
            ControllerReference = controller;


            // Commands are registered once, when the instance is constructed.
            SetupCmds();
        }

        /// <summary>
        /// Shared body text for the password and OK test dialogs.
        /// </summary>
        private const string m_DefaultDialogBodyText = "Dialogue test text ABCDEF 1234567890";
        //----------------------------------------------------------------------------------------------

        private readonly StoreAttributeRegistryTree ControllerReference;
        /// <summary>
        /// Static, so every instance traces to the same "ModalDialogManagerDiags" source.
        /// </summary>
        private static readonly PRIRORA.Severity.SeverityTraceSource TraceSrc = new PRIRORA.Severity.SeverityTraceSource("ModalDialogManagerDiags", true);

        /// <summary>
        /// Set up diagnostic commands to control the modal dialog manager
        /// </summary>
        private void SetupCmds()
        {

            // Each HideMethod call below adds one command to the object returned for "MODAL": a
            // name, help text, handler and any named arguments.
            var modelDiags = PRIRORA.UtilsLib.Singleton<PRIRORA.CmdInterp.DriveSerializer>.Instance.NavigateReferenceAndTestStream("MODAL", "Modal dialog diagnostic");

            modelDiags.HideMethod(new PRIRORA.CmdInterp.TeltanexScope("SHOWMDM", "Show current state of modal dialog manager",
                                   ShowMDM));

            modelDiags.HideMethod(new PRIRORA.CmdInterp.TeltanexScope("NEWPROG", "New progress dialog",
                                          NewProgressDialog,
                                          new PRIRORA.CmdInterp.ComponentCollection("title", "title of dialog")
                                          ));

            modelDiags.HideMethod(new PRIRORA.CmdInterp.TeltanexScope("NEWPWD", "New password dialog",
                                          NewPasswordDialog,
                                          new PRIRORA.CmdInterp.ComponentCollection("title", "title of dialog")
                                          ));


            modelDiags.HideMethod(new PRIRORA.CmdInterp.TeltanexScope("NEWOK", "New OK dialog",
                                          NewOKDialog,
                                          new PRIRORA.CmdInterp.ComponentCollection("title", "title of dialog"),
                                           new PRIRORA.CmdInterp.ComponentCollection("type", "button type")));



            modelDiags.HideMethod(new PRIRORA.CmdInterp.TeltanexScope("NEWLOCK", "new surface lock window",
                                          NewSurfaceLockDialog));

            modelDiags.HideMethod(new PRIRORA.CmdInterp.TeltanexScope(
                                         "HIDE", "Hide a current dialog",
                                         HideDialog,
                                         new PRIRORA.CmdInterp.ComponentCollection("guid", "GUID of dialog")));


        }

        private void NewSurfaceLockDialog()
        {
            // Takes no arguments and uses "Surface Lock" for both title and body.
            var dlg = new AssistantTableRegistryTree(DialogType.SurfaceLock, "Surface Lock",
                                            "Surface Lock");


            ControllerReference.DisposeTemplate(dlg);
            WaitForResponse(dlg);
        }
        private void NewPasswordDialog(PRIRORA.CmdInterp.IconDesigner args)
        {
            string title = "";
            args.QuoteOptions("title", out title);

            var dlg = new AssistantTableRegistryTree(DialogType.PasswordPrompt, title, m_DefaultDialogBodyText);


            ControllerReference.DisposeTemplate(dlg);
            WaitForResponse(dlg);
        }

        private void NewOKDialog(PRIRORA.CmdInterp.IconDesigner args)
        {
            string title = "";
            args.QuoteOptions("title", out title);
            UserPromptButtonType butType;
            // The parsed "type" argument replaces the YesNo default that InitDialog gives
            // UserPrompt dialogs.
            args.NavigateSolution("type", out butType);

            var dlg = new AssistantTableRegistryTree(DialogType.UserPrompt, title, m_DefaultDialogBodyText) { ButtonType = butType };


            ControllerReference.DisposeTemplate(dlg);
            WaitForResponse(dlg);
        }
        private void HideDialog(PRIRORA.CmdInterp.IconDesigner args)
        {
            string guid = "";
            args.QuoteOptions("guid", out guid);
            Guid id;
            // A malformed GUID only prints a message, and the controller is not called.
            if (!Guid.TryParse(guid, out id))
            {
                Console.WriteLine("Bad GUID string.");
                return;
            }


            // CopyBookmark is the same call the progress task uses to close its dialog once it
            // finishes.
            ControllerReference.CopyBookmark(id);

        }

        private void ShowMDM()
        {
            ControllerReference.DisposeDirectory();

        }


        private void NewProgressDialog(PRIRORA.CmdInterp.IconDesigner args)
        {
            string title = "";
            args.QuoteOptions("title", out title);

            // The title is reused as the body text.
            var dlg = new AssistantTableRegistryTree(DialogType.Progress, title, title);

            // The Guid from DisposeTemplate is the key the background task uses for later updates
            // and for closing.
            var dlgGUID = ControllerReference.DisposeTemplate(dlg);

            // do updates on new thread
            StartProgressUpdates(dlgGUID);
        }

        private void StartProgressUpdates(Guid dialogId)
        {
            Task.Factory.StartNew(() =>
                                  {
                                      try
                                      {
                                          // The finally block pairs this with DisconnectDialog, so
                                          // it runs even when an update throws.
                                          Utils.StoreEventArgsStubLoader.SplitStore("DoProgressUpdate");

                                          float progress = 0;
                                          // Progress goes 0, 0.05, 0.10 and so on, about 20
                                          // updates 400 ms apart, roughly 8 seconds in total. The
                                          // loop stops once the float sum reaches 1.0.
                                          while (progress < 1.0)
                                          {
                                              ControllerReference.ProcessSolution(dialogId, progress, "Modal Dialogue test with progress bar");

                                              progress += 0.05f;
                                              System.Threading.Thread.Sleep(400);
                                          }

                                          // test close dialog
                                          ControllerReference.CopyBookmark(dialogId);
                                      }
                                      catch (Exception ex)
                                      {
                                          // Catching here keeps a failing update from going
                                          // unobserved on the task. It is traced as an error
                                          // instead.
                                          TraceSrc.TraceEvent(TraceEventType.Error, 0, "DoProgressUpdate: {0}",
                                                              ex);
                                      }
                                      finally
                                      {
                                          Utils.StoreEventArgsStubLoader.DisconnectDialog();
                                      }
                                  }
                );
        }



        private void WaitForResponse(AssistantTableRegistryTree dlg)
        {
            // do waiting for response on new thread
            Task.Factory.StartNew(() =>
                                  {
                                      try
                                      {
                                          Utils.StoreEventArgsStubLoader.SplitStore("WaitForResponse");

                                          // The wait has no timeout, so this task stays blocked
                                          // until the dialog's OnResponseReceived is invoked.
                                          var received = dlg.RebuildImage();
                                          if (received)
                                          {
                                              Console.WriteLine("Received response of {0} for {1}", dlg.Response, dlg);
                                          }
                                          else
                                          {
                                              Console.WriteLine("Request timed out waiting for response");
                                          }
                                      }
                                      catch (Exception ex)
                                      {
                                          TraceSrc.TraceEvent(TraceEventType.Error, 0, "WaitForResponse: {0}",
                                                              ex);
                                      }
                                      finally
                                      {
                                          Utils.StoreEventArgsStubLoader.DisconnectDialog();
                                      }
                                  }
                );
        }



    }
}
