/*
 * One quick-load showfile slot: a trigger switch that loads the showfile path registered for its
 * slot, and whose LED is lit only while that path matches the current showfile. AllocateCommand
 * stores the path and EnableToolbar compares it with the current show; TextFileTree calls both.
 * Triggering with no path registered only raises a status-bar warning and a trace entry.
 */
using System;
using System.Diagnostics;
using System.IO;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using PRIRORA.Severity;
using PRIRORA.StatusBarLib;
using PRIRORA.UtilsLib;

namespace AudioServer
{
    internal class SolutionDictionary : TriggerSwitchAssignerFunction
    {
        /// <summary>
        /// Showfile path registered for this slot; it stays null until AllocateCommand sets it.
        /// </summary>
        private string outputHeader;
        private static readonly SeverityTraceSource managerList = new SeverityTraceSource("ShowfileQuickLoadSwitchFunction", SourceLevels.Information);

        public SolutionDictionary(string nameToken, AssignerRegularity reasonCount, int syncObjectLength, int activeKeywords, string[] activeNames)
            : base(nameToken, reasonCount, syncObjectLength, activeKeywords, LedStatus.On, LedStatus.On, null)
        {
            AddLegends(activeNames);
        }

        public int ExitPath => Index;

        protected override void TriggerInput()
        {
            if (string.IsNullOrEmpty(outputHeader))
            {
                StatusBar.SendMessage(new WarningMsgEventArgs("Quick Load Showfile " + ExitPath + " triggered, but no Showfile registered"));
                managerList.TraceEvent(TraceEventType.Warning, 0, "Showfile Quick Load slot {0} triggered, but no showfile has been registered.", ExitPath);
            }
            else
            {
                string showFile = outputHeader;
                managerList.TraceEvent(TraceEventType.Warning, 0, "Showfile Quick Load slot {0} triggered. Loading '{1}'", ExitPath, showFile);
                Singleton<Project>.Instance.Server.UserLoadAll(showFile, "Quick Load Slot " + ExitPath);
            }
        }

        public void AllocateCommand(string nameToken)
        {
            outputHeader = nameToken;
        }

        public void EnableToolbar(string nameToken)
        {
            bool isCurrentShowfile;
            try
            {
                // Both paths are normalised with Path.GetFullPath and compared case-insensitively,
                // so "C:\Shows\a.show" and "c:\shows\..\shows\A.SHOW" match. If either side is
                // null or empty the result is false.
                isCurrentShowfile = !string.IsNullOrEmpty(outputHeader) && !string.IsNullOrEmpty(nameToken)
                                    && string.Compare(Path.GetFullPath(outputHeader), Path.GetFullPath(nameToken), StringComparison.OrdinalIgnoreCase) == 0;
            }
            catch (Exception exception)
            {
                isCurrentShowfile = false;
                managerList.TraceEvent(TraceEventType.Error,
                    "UpdateLedForCurrentlyLoadedShowfile current show '{0}', got exception: {1}",
                    nameToken, exception);
            }
            SendToDisplays(isCurrentShowfile ? LedValueEventArgs.On : LedValueEventArgs.Off);
            managerList.TraceEvent(TraceEventType.Information,
                "UpdateLedForCurrentlyLoadedShowfile slot {0}, switch show:'{1}', current show:'{2}', LED {3}",
                ExitPath, outputHeader, nameToken, isCurrentShowfile);
        }
    }
}
