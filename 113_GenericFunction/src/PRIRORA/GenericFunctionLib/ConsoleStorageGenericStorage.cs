/*
 * A file-backed storage in which every instance shares one static FileStorage, with a file path
 * built from the running executable's name. The static constructor runs once, before any instance
 * exists. It registers the CSGS LOAD and SAVE console commands, creates the config directory and
 * builds the shared FileStorage. Each new instance then adds itself to that storage. The static
 * LoadValuesFromFile, SaveValuesToFile and PrepareForShutdown methods pass straight to the shared
 * storage, and loading also raises InitialisedFromFile.
 */
using System;
using System.Diagnostics;
using System.IO;
using PRIRORA.AssignerLib;
using PRIRORA.CmdInterp;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.TalbeVik;
using PRIRORA.UtilsLib;

namespace PRIRORA.GenericFunctionLib
{
    public class ConsoleStorageGenericStorage : FileStorageGenericStorage
    {
        private static readonly SeverityTraceSource s_trace =
            new SeverityTraceSource("ConsoleStorageGenericStorage", SourceLevels.Information);
        /// <summary>
        /// Shared by every instance; it is assigned once in the static constructor and returned by
        /// GetFileStorage.
        /// </summary>
        private static readonly FileStorage s_fileStorage;

        public static event EventHandler InitialisedFromFile;

        static ConsoleStorageGenericStorage()
        {
            RegisterCommands();

            try
            {
                // A failure here is traced rather than thrown, so type initialisation goes on and
                // the FileStorage is still created.
                Directory.CreateDirectory(SystemFilePaths.ConfigFileDir);
            }
            catch(Exception e)
            {
                s_trace.TraceEvent(TraceEventType.Error, "Unable to create config file directory with {0}", e);
            }

            // Two executables are mapped to other names so that they share a file: for example,
            // LiveAudioServer uses AudioServerConsoleStorage.cfg in the config directory.
            string execName = ProcessUtil.ExecutableName;
            if (string.Equals(execName, "LiveAudioServer", StringComparison.Ordinal))
            {
                execName = "AudioServer";
            }
            else if (string.Equals(execName, "BroadcastFrontPanel", StringComparison.Ordinal))
            {
                execName = "MainMenu";
            }
            
            s_fileStorage = new FileStorage(
                new SeverityTraceSource("ConsoleStorageGenericStorage.FileStorage", SourceLevels.Information), 
                Path.Combine(SystemFilePaths.ConfigFileDir, execName + "ConsoleStorage" + ".cfg"));
        }

        public ConsoleStorageGenericStorage(GenericFunction genericFunction)
            :base(genericFunction)
        {
            // The static constructor has already run by this point, so s_fileStorage is set when
            // each instance registers itself.
            s_fileStorage.Add(this);
        }

        private static void RegisterCommands()
        {
            CmdLevel cmdLevel = new CmdLevel("CSGS", "Console Storage Generic Storage");
            cmdLevel.AddCmd(new Cmd("LOAD", "Loads all settings associated with CSGS", LoadValuesFromFile));
            cmdLevel.AddCmd(new Cmd("SAVE", "Saves all settings associated with CSGS", SaveValuesToFile));

            Interp.Instance.AddCmd(cmdLevel);
        }


        protected override FileStorage GetFileStorage()
        {
            return s_fileStorage;
        }

        public static void LoadValuesFromFile()
        {
            // A null argument is passed for both load and save.
            s_fileStorage.LoadValuesFromFile(null);
            // Raised only after the load call returns, with a null sender and empty arguments.
            InitialisedFromFile?.Invoke(null, EventArgs.Empty);
        }

        public static void PrepareForShutdown()
        {
            s_fileStorage.PrepareForShutdown();
        }

        private static void SaveValuesToFile()
        {
            s_fileStorage.SaveValuesToFile(null);
        }

    }
}
