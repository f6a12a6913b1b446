/*
 * Caches one IniFile per file name for the whole process, loading each file the first time it is
 * requested, and saves each cached file on a thread-pool task of its own. GetIniFile creates and
 * loads under the cache lock, so each name is loaded once, and a file whose load fails is still
 * cached, starting empty.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;
using Options;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.TalbeVik
{
    public static class IniFileManager
    {
        private static SeverityTraceSource trace = new SeverityTraceSource("IniFileManager");

        /// <summary>
        /// A plain Dictionary; GetIniFile takes a lock on it.
        /// </summary>
        private static readonly Dictionary<string, IniFile> iniFiles =
            new Dictionary<string, IniFile>();

        /// <summary>
        /// Carries one file into a task so SaveIniFiles can start a separate save for each file.
        /// </summary>
        private sealed class SaveTask
        {
            public IniFile iniFile;

            /// <summary>
            /// Names the pool thread for debugging while the save runs and clears the name in every
            /// case. Exceptions are traced and are rethrown only when
            /// ProcessUtil.UnhandledExceptionsTerminateProcess is set.
            /// </summary>
            internal void Save()
            {
                try
                {
                    ThreadManager.AddAndSetDebugName("SaveIniFiles");

                    iniFile.TrySave();
                }
                catch (Exception ex)
                {
                    trace.TraceEvent(TraceEventType.Error, 0, "IniFileManager: SaveIniFiles: Exception: {0}", ex);

                    if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                    {
                        throw;
                    }
                }
                finally
                {
                    ThreadManager.ClearDebugName();
                }
            }
        }

        public static IniFile GetProcessIniFile()
        {
            // The key is the executable name followed by .ini, so an executable named Mixer gets
            // Mixer.ini.
            return GetIniFile(ProcessUtil.ExecutableName + ".ini");
        }

        public static IniFile GetIniFile(string fileName)
        {
            lock (iniFiles)
            {
                IniFile result;
                if (iniFiles.TryGetValue(fileName, out result))
                {
                    return result;
                }

                result = new IniFile(fileName);
                result.TryLoad();

                iniFiles.Add(fileName, result);
                return result;
            }
        }

        public static void SaveIniFiles()
        {
            foreach (var iniFile in iniFiles.Values)
            {
                // Saves of different files may run in parallel, and SaveIniFiles returns before
                // any of them finish.
                Task.Run(new SaveTask {iniFile = iniFile}.Save);
            }
        }
    }
}
