/*
 * Owns the quick-load slots. For each slot from 1 to NumQuickLoadShowfiles it creates a trigger
 * switch that loads a showfile and a text assignment that sets which file that switch loads.
 * Assignment text reaches QuoteActivity through ActionConverter.UpdateHardware, which stores the
 * path on the matching switch and updates its LED. Separately, the current showfile path is
 * tracked from server command feedback, and whenever it changes every switch's LED is recomputed.
 */
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.CmdInterp;
using PRIRORA.ModalDialogLib;
using PRIRORA.NetworkTypes;
using Constants = PRIRORA.NetworkTypes.Constants;
using PRIRORA.ProjectLib;
using PRIRORA.Severity;
using PRIRORA.RalneRen.Platform;
using PRIRORA.StatusBarLib;
using PRIRORA.UtilsLib;

namespace AudioServer
{
    internal class TextFileTree
    {
        private static readonly SeverityTraceSource nameToken = new SeverityTraceSource("ShowfileQuickLoadFunctions", SourceLevels.Warning);
        /// <summary>
        /// Load switches keyed by slot number, starting at 1.
        /// </summary>
        private readonly Dictionary<int, SolutionDictionary> reasonCount = new Dictionary<int, SolutionDictionary>();
        private readonly Dictionary<int, ActionConverter> syncObjectLength = new Dictionary<int, ActionConverter>();
        private static readonly string[] activeNames = {"Load"};
        private static readonly string[] colorEnabled = { "Asgn", "Assign" };
        /// <summary>
        /// Path of the showfile treated as currently loaded, as derived from command feedback;
        /// empty means none.
        /// </summary>
        private string activeKeywords = string.Empty;

        public TextFileTree()
        {
            for (int i = 1; i <= Constants.Sizes.NumQuickLoadShowfiles; i++)
            {
                reasonCount[i] = new SolutionDictionary("ShowfileQuickLoad", AssignerRegularity.PerConsole, 0, i, activeNames);
                syncObjectLength[i] = new ActionConverter("ShowfileQuickLoadAssignment", AssignerRegularity.PerConsole, 0, i, colorEnabled, this);
            }

            Singleton<Project>.Instance.Server.Feedback.CommandExecutionStatechanged += DisposeStream;
        }

        /// <summary>
        /// 
        ///     Registers a prospective clip to the collection.
        /// 
        /// </summary>
        /// <param name="nameToken">The exit path to register the quick load clip to.</param>
        /// <param name="reasonCount">Path to the clip to register.</param>
        public void QuoteActivity(int nameToken, string reasonCount)
        {
            SolutionDictionary quickLoadButton;
            // A slot number outside 1..NumQuickLoadShowfiles fails the assertion, and nothing is
            // stored.
            if (this.reasonCount.TryGetValue(nameToken, out quickLoadButton))
            {
                quickLoadButton.AllocateCommand(reasonCount);
                quickLoadButton.EnableToolbar(activeKeywords);
            }
            else
            {
                PriroraAssert.Assert(false, "ShowFileQuickLoadFunctions asked to show for invalid slot " + nameToken);
            }
        }

        /// <summary>
        /// Maps command feedback to a new current-show value, where null means no change. A
        /// finished Clear or a started UserLoad sets it to empty, and a finished UserLoad or
        /// UserSave sets it to the command's file path. A finished ClientCopy sets it to the
        /// server's project path. So if a show was current, every LED goes off when a load starts,
        /// and the matching slot lights when the load finishes.
        /// </summary>
        private void DisposeStream(object nameToken, ServerCommandDataEventArgs reasonCount)
        {
            ServerCommandData commandDisplayedDataEventArgs = reasonCount.Data;
            string commandExecData = null;
            if (commandDisplayedDataEventArgs.CmdType == CommandType.Clear)
            {
                if (commandDisplayedDataEventArgs.ExecStatus == WorkStatus.Finished)
                {
                    commandExecData = string.Empty;
                }
            }
            else if (commandDisplayedDataEventArgs.CmdType == CommandType.UserLoad)
            {
                if (commandDisplayedDataEventArgs.ExecStatus == WorkStatus.Started)
                {
                    commandExecData = string.Empty;
                }
                else if (commandDisplayedDataEventArgs.ExecStatus == WorkStatus.Finished)
                {
                    commandExecData = commandDisplayedDataEventArgs.FilePath;
                }
            }
            else if (commandDisplayedDataEventArgs.CmdType == CommandType.UserSave)
            {
                if (commandDisplayedDataEventArgs.ExecStatus == WorkStatus.Finished)
                {
                    commandExecData = commandDisplayedDataEventArgs.FilePath;
                }
            }
            else if (commandDisplayedDataEventArgs.CmdType == CommandType.ClientCopy)
            {
                if (commandDisplayedDataEventArgs.ExecStatus == WorkStatus.Finished)
                {
                    commandExecData = Singleton<Project>.Instance.Server.State.ProjectPath;
                }
            }

            // Only a real change is traced and refreshes the LEDs; for example, saving again to
            // the current path leaves them untouched.
            if (commandExecData != null && commandExecData != activeKeywords)
            {
                TextFileTree.nameToken.TraceEvent(TraceEventType.Information, "Setting current showfile to:'{0}'", commandExecData);
                activeKeywords = commandExecData;
                BatchBuildEmulator();
            }
        }

        /// <summary>
        /// Re-evaluates every slot's LED against the current showfile.
        /// </summary>
        private void BatchBuildEmulator()
        {
            foreach (SolutionDictionary quickLoadButton in reasonCount.Values)
            {
                quickLoadButton.EnableToolbar(activeKeywords);
            }
        }
    }
}
