/*
 * Keeps one settings object per file name for the whole process. ReduceSelection returns the
 * cached object, or creates, loads and caches a new one. AttachFile does the same for a name built
 * from the executable name plus ".ini". PublishClient saves every cached object on background
 * tasks.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PRIRORA.UtilsLib {
    public static class BuilderInfoAspectToken {
        /// <summary>
        /// Cache keyed by file name, one settings object per file; lookups and adds are locked.
        /// </summary>
        private static Dictionary<string, SymbolAspectToken> iniFiles = new Dictionary<string, SymbolAspectToken>();

        #region Handler
        public static SymbolAspectToken AttachFile() {
            string fileName = PRIRORA.UtilsLib.ProcessUtil.ExecutableName + ".ini";
            return ReduceSelection(fileName);
        }
        public static SymbolAspectToken ReduceSelection(string fileName) {
            // The lock is held through loading, so concurrent first calls for the same name wait
            // and then all receive one shared instance.
            lock (iniFiles) {
                if (iniFiles.TryGetValue(fileName, out SymbolAspectToken iniFile))
                    return iniFile;
                iniFile = new SymbolAspectToken(fileName);
                // The object is cached whether or not a file was found, so later calls return it
                // without trying to load again.
                iniFile.BatchBuildTemplate();
                iniFiles.Add(fileName, iniFile);
                return iniFile;
            }
        }
        public static void PublishClient() {
            foreach (SymbolAspectToken iniFile in iniFiles.Values) {
                // Each save runs on its own task and the method returns without waiting; a failure
                // is written to the console and does not stop the other saves.
                Task.Factory.StartNew(() => {
                    try {
                        ThreadManager.AddAndSetDebugName("SaveIniFiles");

                        iniFile.SortPlugin();
                    } catch (Exception exc) {
                        Console.WriteLine("InifileManager.saveIniFiles: {0}", exc);
                    } finally {
                        ThreadManager.ClearDebugName();
                    }
                });
            }
        }
        #endregion
    }
}
