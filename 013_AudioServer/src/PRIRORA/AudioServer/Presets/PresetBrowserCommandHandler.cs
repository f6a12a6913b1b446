/*
 * Handles browser input for preset files. Plain file commands go to the FileBrowserCommandHandler
 * base, while preset commands (save, save-as, load, set notes) run on a background task. While a
 * preset command runs, m_browserUiEnabled is false and the display is sent the disabled state, so
 * InputFromDisplay drops all input until the finally block in ExecutePresetCommand re-enables it
 * and calls UpdateBrowser. After a successful command the left pane is refreshed through
 * CallDirChanged, and the right pane is too when both are sent. Errors are logged and reported,
 * and only InvalidDataException and ApplicationException show their own message.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using AudioServer;
using PRIRORA.ModalDialogLib;
using PRIRORA.NetworkTypes;
using PRIRORA.TalbeVik.Platform.FileSystem;
using PRIRORA.TempestUtils;
using PRIRORA.UtilsLib;

namespace PRIRORA.AudioServer.Presets
{
    /// <summary>
    /// This class just converts from commands and data to generic file commands that it passes to the base FileBrowserCommandHandler
    /// </summary>
    public class PresetBrowserCommandHandler : FileBrowserCommandHandler
    {
        /// <summary>
        /// OnCommandInProgressChanged tells it of each change to the command in progress.
        /// </summary>
        private readonly FileCommandBlockingDialogLauncher _blockingDialogLauncher = new FileCommandBlockingDialogLauncher();
        /// <summary>
        /// Filled once from the constructor argument; GetExtensionFilterList hands out copies of
        /// it.
        /// </summary>
        private readonly List<string> _extensionFilter = new List<string>();

        public PresetBrowserCommandHandler(IFileBrowserDisplayHandler handler, DisplayNameCreator dnc, bool sendBothLeftAndRight, IEnumerable<string> fileExtensionFilter)
                                    : base(handler, dnc, sendBothLeftAndRight)
        {

            #region Constructor
            // The initial GUI data carries the browser UI's current enabled state.
            m_guiData = new FileNavigatorAssignerArgs(){BrowserIsEnabled = m_browserUiEnabled};
            _extensionFilter.AddRange(fileExtensionFilter);

            UserTopLevelDir = XmlFileLayout.CloneNode;
            SystemTopLevelDir = XmlFileLayout.OrderProject;

            MdReader = new PresetMetadataReader();
            CommandInProgressChanged += OnCommandInProgressChanged;

            // Both panes start on the user data drive.
            ChangeDisk(BrowserPaneType.LeftPane, FileSystemFuncs.DiskMgr.UserDataDriveName);
            ChangeDisk(BrowserPaneType.RightPane, FileSystemFuncs.DiskMgr.UserDataDriveName);

            #endregion
        }

        public override void InputFromDisplay(ValueEventArgs valEvArg)
        {
            #region InputFromDisplay

            // Input is ignored while a preset command runs, because the flag stays cleared until
            // ExecutePresetCommand finishes.
            if (!m_browserUiEnabled)
            {
                return;
            }

            // Clears the highlight from any earlier command; ExecutePresetCommand sets it again
            // from the new command's path.
            m_highlightedPath = null;

            switch (valEvArg)
            {
                case FileCmdAssignerArgs _:
                {
                    base.InputFromDisplay(valEvArg);
                    break;
                }
                case PresetCmdAssignerArgs _:
                {
                    // The flag is cleared before the task starts, so a second preset command that
                    // arrives meanwhile is rejected by the check above.
                    m_browserUiEnabled = false;
                    DisplayHandler.SendBrowseData(new FileNavigatorAssignerArgs { BrowserIsEnabled = m_browserUiEnabled });
                    // The catch here only logs, because ExecutePresetCommand handles its own
                    // errors and re-enables the UI itself.
                    Task.Run(() =>
                    {
                        try
                        {
                            ThreadManager.AddAndSetDebugName("ExecutePresetCommand");
                            ExecutePresetCommand(valEvArg as PresetCmdAssignerArgs);
                        }
                        catch (Exception e)
                        {
                            s_trace.TraceEvent(TraceEventType.Error, 0, $"InputFromDisplay: {e}");
                        }
                        finally
                        {
                            ThreadManager.ClearDebugName();
                        }
                    });
                    break;
                }
            }
            #endregion
        }

        protected override List<string> GetExtensionFilterList()
        {
            #region GetExtensionFilterList
            // Returns a new list on each call, so callers cannot change the stored filter.
            return _extensionFilter.ToList();
            #endregion
        }

        // deal with preset-operation specific commands
        private void ExecutePresetCommand(PresetCmdAssignerArgs presetCmd)
        {
            #region ExecutePresetCommand
            try
            {
                // Set before any work is done, so the highlighted path stays set even when the
                // command fails.
                m_highlightedPath = presetCmd.PathArgument;

                switch (presetCmd.PresetCmd)
                {
                    // Save and SaveAs run the same code, and StringArgument is passed as the
                    // notes.
                    case PresetCommand.SaveAs:
                    case PresetCommand.Save:
                    {
                        PresetManager.Instance.SavePreset(presetCmd.PathArgument,
                            presetCmd.CommandArg, presetCmd.StringArgument, presetCmd.OriginInfoStr);
                        break;
                    }
                    case PresetCommand.Load:
                    {
                        PresetManager.Instance.LoadPreset(presetCmd.PathArgument, presetCmd.CommandArg,
                            (int)((AssignerArgs)presetCmd).SurfaceId, presetCmd.OriginInfoStr);
                        break;
                    }
                    case PresetCommand.SetNotes:
                    {
                        s_trace.TraceEvent(TraceEventType.Information, 0,
                            $"PresetNavigator: Added notes to preset file '{presetCmd.PathArgument}', notes length {presetCmd.StringArgument.Length} chars");

                        FileSystemFuncs.SetComment(presetCmd.PathArgument, presetCmd.StringArgument);
                        break;
                    }
                    default:
                    {
                        // An unknown command throws, and because ArgumentException is neither of
                        // the types below, it is reported with the generic message.
                        throw new ArgumentException("arg");
                    }
                }

                // The listings are refreshed only after a command succeeds, because an exception
                // skips these calls.
                CallDirChanged(m_leftBrowseDirInfo.CurPos.FullName);

                if (m_sendBothLeftAndRight && m_rightBrowseDirInfo != null)
                {
                    CallDirChanged(m_rightBrowseDirInfo.CurPos.FullName);
                }
            }
            catch (Exception e)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, $"ExecutePresetCommand: Exception {e}");
                var error = "Error during preset operation.";
                // Only these two exception types show their own message; every other type shows
                // the fixed text above.
                switch (e)
                {
                    case InvalidDataException _:
                    case ApplicationException _:
                        error = e.Message;
                        break;
                }
                ReportError(error);
            }
            finally
            {
                // Runs on success and on failure alike, so the browser is re-enabled either way.
                m_browserUiEnabled = true;
                UpdateBrowser();
            }
            #endregion
        }

        private void OnCommandInProgressChanged(object sender, CommandProgressEventArgs e)
        {
            _blockingDialogLauncher.SetCommandInProgress(e.Command);
        }
    }
}
