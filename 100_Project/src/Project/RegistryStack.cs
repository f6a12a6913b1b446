/*
 * Adds a "PROJECTS" level of console diagnostic commands. Each command reads its arguments and
 * calls into the Server of the Project singleton to clear, save, load, copy, cancel or report,
 * printing the results to the console. A handler on the server's command state feedback prints
 * updates for the last id given to CANCEL. When DIAG has been switched on, it also prints the
 * results of each finished command. LSM lists the base class's browse path together with the
 * metadata read for each item.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

using PRIRORA.CmdInterp;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using PRIRORA.TalbeVik.FileSystem;
using PRIRORA.UtilsLib;

namespace Project
{
    //-----------------------------------------------------------------------------------------------------------------

    class RegistryStack : FileSystemDiags
    {
        /// <summary>
        /// The last id given to CANCEL, and -1 before any. It stays set after that command ends, so
        /// later events with the same id are still printed.
        /// </summary>
        int m_CommandId = -1;
        /// <summary>
        /// Switched by DIAG and off at start; it gates only the finished-command output, not the
        /// cancel-id output.
        /// </summary>
        bool m_IsDiagnosticModeOn;
        
        /// <summary>
        /// Passed both to the base constructor and as the console level name, so the two always
        /// match.
        /// </summary>
        const string ctr0_ID = "PROJECTS";
        const string ctr0_Name = "Projects system";

        ProjectMetadataReader read_data = new ProjectMetadataReader();

        
        //---------------------------------------------------------------------------------

        public RegistryStack()
            : base( SystemFilePaths.UserProjectsDir, ctr0_ID, ctr0_Name )
        {
            InitConsole();
        }
        //---------------------------------------------------------------------------------
        private void InitConsole()
        {
            CmdLevel level = Singleton<Interp>.Instance.FindOrAddLevel( ctr0_ID, ctr0_Name );

            level.AddCmd(new Cmd("CLEAR", "Clear all Clients.", ClearAll));
            level.AddCmd(new Cmd("CHECK", "Check for unsaved changes.", CheckForUnsaved));
            // The argument names given here must match the strings that SaveAll and LoadAll pass
            // to GetValueForArgument.
            level.AddCmd(new Cmd("SAVE", "Save all Clients.",  SaveAll, new MandatoryArgument("save file", "Save file")));
            level.AddCmd(new Cmd("LOAD", "Load all Clients.",  LoadAll, new MandatoryArgument("load file", "Load file")));
            level.AddCmd(new Cmd("BGND", "Queue a background sav.e", BackgroundSave));
            level.AddCmd(new Cmd("INFO", "Get project system current info.", ShowInfo));
            level.AddCmd(new Cmd("DIAG", "Toggle command diagnostic feedback.", ToggleDiagnostics));
            level.AddCmd(new Cmd("CLIENTCOPY", "Copy data from one client to another.", ClientCopy, new MandatoryArgument("source", "source client"), new MandatoryArgument("dest", "dest client")));
            level.AddCmd(new Cmd("CANCEL", "Try to cancel a command in the queue.", CancelCommand, new MandatoryArgument("cmd id", "Command ID to cancel")));
            level.AddCmd(new Cmd("LSM", "List show files and directories, with any found metadata.", ListShowFiles));

            // Console output for command state changes comes from this subscription, on whatever
            // thread raises the feedback event.
            Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.Feedback.CommandExecutionStatechanged += CommandStateChangedHandler;
        }

        private void ClientCopy(UserArgumentValues args)
        {
            string source = "";
            string dest = "";

            args.GetValueForArgument("source", out source);
            args.GetValueForArgument("dest", out dest);

            Console.WriteLine("Copy {0} to {1}", source, dest);

            var srcClient = Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.Clients.IncreaseConnection(source);
            var dstClient = Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.Clients.IncreaseConnection(dest);

            // A null result for either name stops the copy before UncheckComponent is called.
            if (srcClient == null || dstClient == null)
            {
                Console.WriteLine("Bad clients for copy");
                return;
            }

            Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.UncheckComponent(srcClient, dstClient);

        }

        private void ToggleDiagnostics()
        {
            m_IsDiagnosticModeOn = !m_IsDiagnosticModeOn;
            Console.WriteLine("Diagnostic feedback = " + m_IsDiagnosticModeOn);
        }


        private void CancelCommand(UserArgumentValues args)
        {
            // Kept in a field and not a local so that CommandStateChangedHandler can pick out
            // later events for this command.
            args.GetInt32ValueForArgument("cmd id", out m_CommandId);

            CancelRequestState result = Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.CancelQueuedCommand( m_CommandId );
            Console.WriteLine("CancelCmd: cancel request result is {0}", result );
        }

        void CommandStateChangedHandler( object sender, ServerCommandDataEventArgs e )
        {
            // Matching is on e.Data.Id, and this line prints even when diagnostic mode is off.
            if ( e.Data.Id == m_CommandId )
            {
                // it's our cancel request...
                Console.WriteLine("RequestHandler: current cancel request state is {0}", e.Data.State );
            }

            if ( !m_IsDiagnosticModeOn )
            {
                return;
            }

            // Only the CommandFinished state prints, with one line for each entry in Result.
            if ( e.Data.State == CommandState.CommandFinished )
            {
                Console.WriteLine("** Command Finished: {0} **", e.Data.CommandDescription );

                foreach ( var x in e.Data.Result )
                {
                    Console.WriteLine("Finished command data: {0}", x );
                }
            }
        }

        private void ClearAll()
        {
            Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.UserClearAll("Local Server Code");
        }

        private void ShowInfo()
        {
            // The suffix is empty when ProjectPathValid is true and "(File does not exist)" when
            // it is false.
            Console.WriteLine("Current project path is {0} {1}", 
                Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.State.ProjectPath, 
                Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.State.ProjectPathValid ? "" : "(File does not exist)" );

            Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.Clients.GenerateSymbol();
        }

        private void CheckForUnsaved()
        {
            Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.CheckForUnsaved();
        }

        private void SaveAll( UserArgumentValues args )
        {
            string localFile = "";
            args.GetValueForArgument("save file", out localFile);

            // A plain name such as "show1" ends up under UserProjectsDir; because Path.Combine
            // returns a rooted second argument unchanged, an absolute path is used as given.
            localFile = Path.Combine(SystemFilePaths.UserProjectsDir, localFile);
            Console.WriteLine("About to save to {0}", localFile);

            Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.UserSaveAll(localFile, "TERMINAL DIAGNOSTIC");
        }

        private void BackgroundSave()
        {
            ProgressFeedbackData fb = new ProgressFeedbackData
            {
                Handler = ProgressHandler
            };

            Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.BackgroundSaveAll(ThreadPriority.Normal, fb);
            Console.WriteLine("Waiting for command...");
            // Blocks the console thread until the background save signals CompletionResetEvent;
            // ProgressHandler prints progress in the meantime.
            fb.CompletionResetEvent.WaitOne();
            Console.WriteLine("Background save finished!");
        }

        private void LoadAll( UserArgumentValues args )
        {
            string localFile = "";
            args.GetValueForArgument("load file", out localFile);

            localFile = Path.Combine(SystemFilePaths.UserProjectsDir, localFile);
            Console.WriteLine("About to load from {0}", localFile);

            Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.UserLoadAll(localFile, "TERMINAL DIAGNOSTIC");
        }

        // This is a diagnostic command for meta data trial:
        private void ListShowFiles()
        {
            // Get the data from the browse path:
            List<DirItem> childItems = PRIRORA.TalbeVik.FileSystem.FileSystemFuncs.GetDirContents( m_browsePath );

            Console.WriteLine("In directory: {0}", m_browsePath.CurPos);

            // List the child items:
            foreach (var childItem in childItems)
            {
                // The metadata is stored on the item before printing, so the lines below read
                // fields from the result of GetMetadata.
                childItem.ItemMetaData = read_data.GetMetadata(childItem);

                if (!childItem.IsDirectoryType)
                {
                    Console.WriteLine("File:{0}: Mod time:{1} Template:{2}", childItem.ItemName, childItem.ItemMetaData.ModTime, childItem.ItemMetaData.IsSystemTemplateItem );
                    Console.WriteLine("Info:{0}, {1}, {2}", childItem.ItemMetaData.Product, childItem.ItemMetaData.ModelStr, childItem.ItemMetaData.SampleRateStr );
                    Console.WriteLine("Vers:File:{0}, System:{1}", childItem.ItemMetaData.DataVersionInfo, childItem.ItemMetaData.SystemVersionInfo );
                }
                else
                {
                    Console.WriteLine("Dir:{0}: Template:{1}", childItem.ItemName, childItem.ItemMetaData.IsSystemTemplateItem);
                }

                Console.WriteLine();
            }
        }
        private void ProgressHandler(object sender, EventArgs e)
        {
            // Only integer progress values are printed; any other kind of event args is ignored.
            var ivev = e as IntValueEventArgs;

            if (ivev != null)
            {
                Console.WriteLine("Progress is {0}", ivev.IntValue);
            }
        }
    }
}
