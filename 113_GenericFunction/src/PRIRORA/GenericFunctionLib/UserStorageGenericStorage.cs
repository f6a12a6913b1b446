using System;
using System.Diagnostics;
using System.IO;
using PRIRORA.CmdInterp;
using PRIRORA.Severity;
using PRIRORA.TalbeVik;
using PRIRORA.UtilsLib;

namespace PRIRORA.GenericFunctionLib
{
    public class UserStorageGenericStorage : FileStorageGenericStorage
    {
        #region Constructors

        /// <summary>
        ///     Initializes a new instance of the <see cref="UserStorageGenericStorage" /> class.
        /// </summary>
        /// <param name="genericFunction">
        ///     The generic function to which this class is attached.
        /// </param>
        public UserStorageGenericStorage(GenericFunction genericFunction)
          : base(genericFunction)
        {
            // Every instance registers with the one shared file, so a single load or save covers
            // every user-stored function.
            fileStorage.Add(this);
        }

        /// <summary>
        /// Runs once, before the first instance is made. The data directory has to be attempted
        /// before the FileStorage is built on a path inside it.
        /// </summary>
        static UserStorageGenericStorage()
        {
            traceSource = new SeverityTraceSource("UserStorageGenericStorage", SourceLevels.Information);

            // The USGS LOAD and SAVE commands are registered before fileStorage is assigned. They
            // only read it when invoked, not here.
            RegisterBoilerplateCommands();

            // Although the documentation states that CreateDirectory does nothing if
            // the directory already exists, in practice it throws exceptions for
            // unknown reasons. Let's wrap the call to CreateDirectory in a try-catch
            // block and ignore all exceptions.
            try
            {
                Directory.CreateDirectory(SystemFilePaths.ProductPerUserHiddenDataDir);
            }
            catch (Exception e)
            {
                traceSource.TraceEvent(TraceEventType.Error, "Unable to create product user data directory with {0}", e);
            }
            // The file name takes the executable name as a prefix, so each program keeps its own
            // user settings file in the shared directory.
            fileStorage = new FileStorage(new SeverityTraceSource("UserStorageGenericStorage.FileStorage", SourceLevels.Information), Path.Combine(SystemFilePaths.ProductPerUserHiddenDataDir, ProcessUtil.ExecutableName + "UserStorage" + ".cfg"));
        }

        #endregion

        #region Others

        protected override FileStorage GetFileStorage()
        {
            return fileStorage;
        }

        public static void LoadValuesFromFile()
        {
            fileStorage.LoadValuesFromFile(null);
        }

        private static void RegisterBoilerplateCommands()
        {
            CmdLevel usgsCmdLevel = new CmdLevel("USGS", "User Storage Generic Storage");

            usgsCmdLevel.AddCmd(new Cmd("LOAD", "Loads all settings associated with USGS", LoadSettingsFromFile));
            usgsCmdLevel.AddCmd(new Cmd("SAVE", "Saves all settings associated with USGS", SaveSettingsToFile));
            Singleton<Interp>.Instance.AddCmd(usgsCmdLevel);
        }

        private static void LoadSettingsFromFile()
        {
            fileStorage.LoadValuesFromFile(null);
        }

        private static void SaveSettingsToFile()
        {
            fileStorage.SaveValuesToFile(null);
        }

        #endregion

        #region Fields

        private static readonly SeverityTraceSource traceSource;
        private static readonly FileStorage fileStorage;

        #endregion
    }
}
