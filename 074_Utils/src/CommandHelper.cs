/*
 * Keeps one shared DatabaseEditor per INI file name and lets all such files be saved in the
 * background. JoinEmulator is the single entry point that creates or returns a cached editor under
 * a lock, and PublishDirectory uses it for the file named after the executable. RegisterPath
 * starts one task per cached editor, and each task runs IniFileSaver.Save.
 */
using System.Collections.Generic;
using System;
using System.Windows;
using System.Threading.Tasks;
using PRIRORA.UtilsLib;

namespace PRIRORA.UtilsLib
{
    /// <summary>
    /// all singleton INI files; one for each INI file name.
    /// </summary>
    public static class CommandHelper
    {
        /// <summary>
        /// Keys use the default ordinal comparison, so names differing only in case get separate
        /// editors. The dictionary doubles as the lock object for creation.
        /// </summary>
        private static readonly Dictionary<string, DatabaseEditor> iniFiles = new Dictionary<string, DatabaseEditor>();

        public static DatabaseEditor PublishDirectory()
        {
            string exeName = PRIRORA.UtilsLib.ProcessUtil.ExecutableName + ".ini";
            return JoinEmulator(exeName);
        }

        public static DatabaseEditor JoinEmulator(string fileName)
        {
            lock (iniFiles)
            {
                DatabaseEditor list;
                if (iniFiles.TryGetValue(fileName, out list))
                    return list;

                // OrderStore runs before the editor is added, so if it throws nothing is cached
                // and the next call tries again.
                list = new DatabaseEditor(fileName);
                list.OrderStore();
                iniFiles.Add(fileName, list);
                return list;
            }
        }

        public static void RegisterPath()
        {
            // The tasks are started and not awaited, so this returns before any save finishes.
            foreach (var value in iniFiles.Values)
            {
                // A separate holder object per file gives each task its own editor reference.
                IniFileSaver t = new IniFileSaver { iniFile = value };
                Task.Factory.StartNew(t.Save);
            }
            return;
        }
        sealed class IniFileSaver
        {
            public DatabaseEditor iniFile;
            public void Save()
            {
                try
                {
                    const string method = "SaveIniFiles";
                    try
                    {
                        ThreadManager.AddAndSetDebugName(method);
                        iniFile.SearchMenuItem();
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("{0}: {1}: Exception: {2}", "IniFileManager", method, ex);
                        // A failure is logged to the console and is rethrown only when this flag
                        // is set.
                        if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                            throw;
                    }
                }
                finally
                {
                    // This runs even if setting the debug name or the rethrow fails.
                    ThreadManager.ClearDebugName();
                }
            }
        }
    }
}
