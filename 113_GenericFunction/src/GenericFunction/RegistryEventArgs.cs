/*
 * Keeps assigner values in a configuration file outside the project. Each instance joins a static
 * list, and loading reads the file with DataContractSerializer as a list of FuncStore entries,
 * matched to instances by signature string. Change events only schedule a save once a full load
 * has succeeded, and a one-shot timer delays the save until 5000 ms after the last change. Saving
 * runs on a task, snapshots every instance's value under the list lock and rewrites the whole
 * file. The static constructor also registers console LOAD and SAVE commands.
 */
using System.Threading.Tasks;
using PRIRORA.CmdInterp;
using PRIRORA.Severity;
using PRIRORA.GenericFunctionLib;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Threading;

namespace PRIRORA.GenericFunctionLib
{
    /// <summary>A function whose value is kept in the console storage file.</summary>
    public class RegistryEventArgs : BookmarkDesigner
    {
        /// <summary>
        /// Each new change restarts this delay, so a burst of changes less than 5000 ms apart
        /// produces a single write.
        /// </summary>
        private const int SaveDelayMilliseconds = 5000;
        private const string StorageName = "ConsoleStorage";
        private static readonly SeverityTraceSource trace;
        private static readonly string storageFilePath;
        /// <summary>
        /// Instances are added here and never removed; the list itself serves as the lock for
        /// adding and for taking the save snapshot.
        /// </summary>
        private static readonly List<RegistryEventArgs> instances;
        /// <summary>
        /// Created by the first ScheduleSave and only re-armed after that.
        /// </summary>
        private static Timer saveTimer = null;
        /// <summary>
        /// Set only by a full load, one with no single assigner, that read the file or found it
        /// missing or corrupt.
        /// </summary>
        private static bool initialisedFromFile;

        /// <summary>
        /// Initializes a new instance of the <see cref="RegistryEventArgs"/> class.
        /// </summary>
        /// <param name="assigner">
        /// The assigner owned by the function.
        /// </param>
        public RegistryEventArgs(IconDesigner assigner)
            : base(assigner)
        {
            // Same lock as the snapshot in SaveValuesToFile, so a save never enumerates the list
            // while an instance is being added.
            lock (instances)
            {
                instances.Add(this);
            }
        }

        /// <summary>Initializes static members of the <see cref="RegistryEventArgs"/> class.</summary>
        static RegistryEventArgs()
        {
            trace = new SeverityTraceSource(StorageName + "GenericStorage", true);
            string program = ProcessUtil.ExecutableName;
            // One executable name is mapped to another, so both processes use the same storage
            // file.
            if (program == "LiveAudioServer")
            {
                program = "AudioServer";
            }

            // For example, an executable named Tool gives ToolConsoleStorage.cfg inside FreeNode.
            storageFilePath = Path.Combine(PathDictionaryServerLayout.FreeNode, program + StorageName + ".cfg");
            InitialisedFromFile = false;
            instances = new List<RegistryEventArgs>();

            // The commands exist as soon as the type is first used, before any instance is created
            // or any load is run.
            RegisterCommands();
        }

        /// <summary>Loads this function's value from the storage file.</summary>
        public void BuildPane()
        {
            // Applies only this instance's entry and never sets InitialisedFromFile.
            UpdateToolbox(this);
        }

        /// <summary>
        /// Common method for events that are attached to a timer.
        /// </summary>
        /// <param name="context">
        /// The event args supplied with the event.
        /// </param>
        public override void ChangeAspect(ValueEventArgs context)
        {
            // Values copied in by the first full load are applied before the flag is set, so they
            // do not schedule a save; no save is scheduled until that load has completed.
            if (RegistryEventArgs.InitialisedFromFile)
            {
                ScheduleSave();
            }
        }

        /// <summary>Gets a value indicating whether all values have been loaded from the storage file.</summary>
        public static bool InitialisedFromFile
        {
            get
            {
                return initialisedFromFile;
            }

            private set
            {
                initialisedFromFile = value;
            }
        }

        private static void RegisterCommands()
        {
            PartitionSerializer group = new PartitionSerializer("CSGS", "Console Storage Generic Storage");

            // LOAD runs a full load for all instances; SAVE queues an immediate save without
            // waiting for the timer.
            group.CheckMenuItem(new TreeNodeSerializer(
                                                    "LOAD",
                                                    "Loads all settings associated with CSGS",
                                                    LoadCommand));
            group.CheckMenuItem(new TreeNodeSerializer(
                                                    "SAVE",
                                                    "Saves all settings associated with CSGS",
                                                    SaveCommand));
            Singleton<PathConverter>.Instance.AddAddin(group);
        }

        private static void LoadCommand()
        {
            UpdateToolbox();
        }

        /// <summary>
        /// Update the value
        /// </summary>
        public static void UpdateToolbox()
        {
            UpdateToolbox(null);
        }

        /// <summary>
        /// Update the value
        /// </summary>
        /// <param name="assigner">
        /// The assigner.
        /// </param>
        private static void UpdateToolbox(RegistryEventArgs assigner)
        {
            try
            {
                // Stays false only when reading fails for a reason other than corrupt content;
                // then nothing is applied and the flag stays unset, so a later load can try again.
                bool loadedFromFile = false;

                List<FuncStore> functionTable = new List<FuncStore>();

                try
                {
                    // A missing file leaves the table empty but still counts as a successful read.
                    if (File.Exists(storageFilePath))
                    {
                        using (Stream stream = File.Open(storageFilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                        {
                            DataContractSerializer serializer = new DataContractSerializer(typeof(List<FuncStore>));
                            functionTable = (List<FuncStore>)serializer.ReadObject(stream);
                        }
                    }

                    loadedFromFile = true;
                }
                catch (Exception exception)
                {
                    trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Could not load values from file with: {0}", exception);

                    // Only XML or serialization errors delete the file; other errors, such as an
                    // I/O failure, leave the file in place and count as a failed read.
                    if (exception is System.Xml.XmlException || exception is SerializationException)
                    {
                        trace.TraceEvent(System.Diagnostics.TraceEventType.Critical, 0, "Console storage file has been detected as corrupted. Deleting.");
                        File.Delete(storageFilePath);

                        // The corrupted file is gone, so this counts as a load of a missing file.
                        loadedFromFile = true;
                    }
                }

                if (loadedFromFile)
                {
                    try
                    {
                        foreach (FuncStore funcStore in functionTable)
                        {
                            // With no assigner, the first registered instance whose signature
                            // matches the entry is used; with an assigner, only that assigner's
                            // own entry is applied. Entries with no matching instance are skipped.
                            RegistryEventArgs function = assigner == null ? instances.Find(x => x.ExitDialog.GenericAssignerFunction.Id.SignatureString() == funcStore.NameKey) : (assigner.ExitDialog.GenericAssignerFunction.Id.SignatureString() == funcStore.NameKey ? assigner : null);
                            if (function != null)
                            {
                                try
                                {
                                    // Loading marks the update as coming from the file; finally
                                    // clears it even if CopyCommand throws, and one failing entry
                                    // does not stop the others.
                                    function.Loading = true;
                                    function.ExitDialog.CopyCommand(funcStore.FuncVal, false);
                                }
                                catch (Exception exception)
                                {
                                    trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Could not set values with: {0}", exception);
                                }
                                finally
                                {
                                    function.Loading = false;
                                }
                            }
                        }
                    }
                    catch (Exception exception)
                    {
                        trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Could not set values with: {0}", exception);
                    }
                }

                if (assigner == null && loadedFromFile)
                {
                    InitialisedFromFile = true;
                }
            }
            catch (Exception exception)
            {
                trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "LoadValuesFromFile: {0}", exception);
            }
        }

        /// <summary>Queue up save serialization tasks.</summary>
        private static void SaveCommand()
        {
            QueueSave(null);
        }

        private static void QueueSave(object state)
        {
            // Runs the write on a thread-pool task, so the timer callback and the console command
            // return at once.
            Task.Factory.StartNew(SaveValuesToFile);
        }

        private static void ScheduleSave()
        {
            if (saveTimer == null)
            {
                // A period of -1 makes the timer fire once; Change restarts the countdown rather
                // than adding another save.
                saveTimer = new Timer(QueueSave, null, RegistryEventArgs.SaveDelayMilliseconds, -1);
            }
            else
            {
                saveTimer.Change(RegistryEventArgs.SaveDelayMilliseconds, -1);
            }
        }

        private static void SaveValuesToFile()
        {
            try
            {
                // Paired with ExitActivator in the finally block, which runs whether the save
                // succeeds, fails or rethrows.
                ToolbarEventArgsServerLayout.DisableWindow("SaveValuesToFile");
                List<FuncStore> functionTable = new List<FuncStore>();
                // The values are copied under the lock, so the file write below happens without
                // holding it.
                lock (instances)
                {
                    foreach (RegistryEventArgs function in instances)
                    {
                        functionTable.Add(new FuncStore { NameKey = function.ExitDialog.GenericAssignerFunction.Id.SignatureString(), FuncVal = function.ExitDialog.CurrentUngroupedValue });
                    }
                }

                try
                {
                    PathDictionaryServerLayout.SearchToolbar(PathDictionaryServerLayout.FreeNode, null, null, null);
                    // FileMode.Create truncates the file, so it ends up holding only the instances
                    // registered in this process; entries for any other signatures are dropped.
                    using (Stream stream = File.Open(storageFilePath, FileMode.Create, FileAccess.Write, FileShare.None))
                    {
                        DataContractSerializer serializer = new DataContractSerializer(typeof(List<FuncStore>));
                        serializer.WriteObject(stream, functionTable);
                    }
                }
                catch (Exception exception)
                {
                    trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Could not save values to file with: {0}", exception);
                    // A failed write re-arms the timer, so the save is tried again 5000 ms later
                    // and keeps repeating while writes fail.
                    ScheduleSave();
                }
            }
            catch (Exception exception)
            {
                trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "SaveValuesToFile: {0}", exception);
                // The exception is rethrown only when the process is set to terminate on unhandled
                // exceptions; otherwise it is only traced.
                if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                {
                    throw;
                }
            }
            finally
            {
                ToolbarEventArgsServerLayout.ExitActivator();
            }
        }
    }
}
