/*
 * Singleton that owns the server's access control configuration: the list of access levels and the
 * level mapped to each local and remote FPP index. Initialise runs four steps in order: it creates
 * the assigner functions, loads or creates the configuration file under a named mutex, hooks the
 * server-to-client slot assignment control, and registers diagnostic commands. Because the
 * functions subscribe to the loaded events in their constructors, they exist before the load
 * raises those events. Loading prefers AccessControlConfiguration.xml, converts the older
 * AccessControl.xml when only that exists, and otherwise builds defaults and saves them. Level
 * changes and local FPP mappings are written back to the new file, while remote FPP mappings live
 * only in memory and are reset when a client connects or disconnects.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml.Serialization;
using System.Threading;
using PRIRORA.AssignerLib;
using PRIRORA.CmdInterp;
using PRIRORA.NetworkTypes;
using PRIRORA.AudioServer.AccessControl.AssignerFunctions;
using PRIRORA.NetworkTypes.AccessControlArgs;
using PRIRORA.UtilsLib;
using PRIRORA.Severity;

namespace PRIRORA.AudioServer.AccessControl
{
    public class AccessControlManager : Singleton<AccessControlManager>
    {
        #region private data
        /// <summary>
        /// Named system-wide mutex, so any process opening the same name shares it. It is created
        /// unowned and is held only around reading or writing the configuration file.
        /// </summary>
        private readonly Mutex accessControlFileMutex = new Mutex(false, "AccessControlConfig.FileMutex");
        /// <summary>
        /// Trace source named after the declaring class, found by reflection.
        /// </summary>
        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource(MethodBase.GetCurrentMethod().ReflectedType.Name);
        private AccessControlConfig accessControlConfig;
        #endregion

        /// <summary>
        /// Milliseconds to wait for the file mutex before the load or save gives up.
        /// </summary>
        private const int WaitForMutexTimeout = 5000;
        /// <summary>
        /// Raised with the full list of level values after a load and after the levels are
        /// replaced.
        /// </summary>
        public event EventHandler AccessControlConfigLevelsLoaded;
        /// <summary>
        /// Raised once per mapped FPP after a load. Each event carries the regularity and index so
        /// every active-level function can pick out its own.
        /// </summary>
        public event EventHandler AccessControlConfigMappingsLoaded;


        public AccessControlManager()
        {

        }
        /// <summary>
        /// Legacy-format configuration; assigned only while converting an old AccessControl.xml.
        /// </summary>
        public AccessControlConfig AccessControlConfig
        {
            get
            {
                return accessControlConfig;
            }
            private set
            {
                accessControlConfig = value;
            }
        }
        /// <summary>
        /// Path of the legacy file; this class only reads it as a conversion source.
        /// </summary>
        private static string AccessControlConfigFile
        {
            get
            {
                return Path.Combine(SystemFilePaths.ConfigFileDir, @"AccessControl.xml");
            }
        }

        private AccessControlConfiguration accessControlConfigurationv2;

        /// <summary>
        /// Current configuration, null until LoadAccessControlConfigFile runs. That method falls
        /// back to defaults when the file is missing, incomplete or fails to load.
        /// </summary>
        public AccessControlConfiguration AccessControlConfiguration
        {
            get 
            {
                return accessControlConfigurationv2;
            }
            private set
            {
                accessControlConfigurationv2 = value;
            }
        }

        /// <summary>
        /// Path of the current-format file, the one file this class writes.
        /// </summary>
        private static string AccessControlConfigurationFileName
        {
            get
            {
                return Path.Combine(SystemFilePaths.ConfigFileDir, @"AccessControlConfiguration.xml");
            }
        }


        #region Public Functions

        /// <summary>
        /// The order matters. Functions must exist and be subscribed before
        /// LoadAccessControlConfigFile raises the loaded events, or the first levels and mappings
        /// would reach no display.
        /// </summary>
        public void Initialise()
        {
            AddFunctions();
            LoadAccessControlConfigFile();
            AddAssignables();
            CmdInitialiseAccessControl();
        }

        /// <summary>
        /// Asserts the index lies in the local automated surface range, inclusive at both ends. It
        /// then records the mapping and saves the whole configuration to file.
        /// </summary>
        public void SetAccessLevelOfFpp(int fppIndex, Guid accessLevelId)
        {
            PriroraAssert.Assert(AssignerRegularityHelper.Min(AssignerRegularity.PerLocalAutomatedSurface) <= fppIndex &&
                !(fppIndex > AssignerRegularityHelper.Max(AssignerRegularity.PerLocalAutomatedSurface)));

            AccessControlConfiguration.SetLocalMappedAccessLevel(fppIndex, accessLevelId);
            UpdateAccessControlConfigFile();
        }

        /// <summary>
        /// Same inclusive range check for remote surfaces. The mapping is changed in memory only,
        /// because the slot events below reset it whenever a client connects or leaves.
        /// </summary>
        public void SetAccessLevelOfRemoteFpp(int remoteFppIndex, Guid accessLevelId)
        {
            PriroraAssert.Assert(AssignerRegularityHelper.Min(AssignerRegularity.PerRemoteAutomatedSurface) <= remoteFppIndex &&
                !(remoteFppIndex > AssignerRegularityHelper.Max(AssignerRegularity.PerRemoteAutomatedSurface)));

            AccessControlConfiguration.SetRemoteMappedAccessLevel(remoteFppIndex, accessLevelId);
            // don't save changes to config file as remote will be reset 
        }

        /// <summary>
        ///  Function that replaces the current levels with the new levels,
        ///  saves them to file and notifies listeners
        /// </summary>
        public void UpdateAccessControlConfiguration(List<AccessControlLevelValues> accessControlLevels)
        {
            // Replace, then save, then notify. Notifying re-raises the levels event and a mapping
            // event for every mapped local and remote FPP, not just the levels.
            AccessControlConfiguration.UpdateAccessLevels(accessControlLevels);
            UpdateAccessControlConfigFile();
            OnAccessControlConfigLoaded();
        }
        #endregion

        #region Private Functions
        private void AddFunctions()
        {
            // One console-wide function for the level list. It is handed this manager so it can
            // subscribe to AccessControlConfigLevelsLoaded.
            AccessControlLevelsFunction accessControlLevelsFunc = new AccessControlLevelsFunction(
                new FunctionId(
                    @"AccessControlLevels",
                    AssignerRegularity.PerConsole,
                    0,
                    0),
                    this);

            // One function per local surface index. The instance is not stored here; its
            // constructor subscribes it to AccessControlConfigMappingsLoaded, so the manager's
            // event holds a reference to it.
            foreach (int i in AssignerRegularityHelper.AllRegulars(AssignerRegularity.PerLocalAutomatedSurface))
            {
                LocalFppActiveAccessLevelFunction activeAccessLevelFunction = new LocalFppActiveAccessLevelFunction(
                    new FunctionId(
                        @"CurrentAccessLevel",
                        AssignerRegularity.PerLocalAutomatedSurface,
                        i,
                        0));
            }
            // Remote functions are kept by index so the slot handler can push a reset level to the
            // matching function. The capacity is only a sizing hint taken from the highest remote
            // index.
            remoteFppActiveAccessLevelFunctions = new Dictionary<int, RemoteFppActiveAccessLevelFunction>(AssignerRegularityHelper.Max(AssignerRegularity.PerRemoteAutomatedSurface));
            foreach (int i in AssignerRegularityHelper.AllRegulars(AssignerRegularity.PerRemoteAutomatedSurface))
            {
                remoteFppActiveAccessLevelFunctions.Add(i,
                    new RemoteFppActiveAccessLevelFunction(
                        new FunctionId(
                            @"CurrentAccessLevel",
                            AssignerRegularity.PerRemoteAutomatedSurface,
                            i,
                            0)));
            }
        
        }

        private Dictionary<int, RemoteFppActiveAccessLevelFunction> remoteFppActiveAccessLevelFunctions;

        /// <summary>
        /// Binds an automatic control to the current server's slot assignment function, so this
        /// manager hears client connect and disconnect commands through DisplayChanged.
        /// </summary>
        private void AddAssignables()
        {
            AutoEventAssignerControl serverToRemoteClientSlotAssignmentCtrl = new AutoEventAssignerControl(
                @"ServerToRemoteClientAssignmentCtrl",
                AssignerRegularity.PerAutomatic,
                0,
                0);
            serverToRemoteClientSlotAssignmentCtrl.DisplayChanged += ServerToRemoteClientAssignmentDisplayChanged;
            Assigner.TheAssigner.AssignById(serverToRemoteClientSlotAssignmentCtrl, 
                new NetworkFunctionId(@"AudioServerToClientSlotAssignment", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.CurrentServer));
        }

        /// <summary>
        /// Events of any other argument type are ignored. The slot number is used directly as the
        /// remote FPP index; for example, slot 3 resets the mapping at key 3 and notifies the
        /// function stored under 3. Only a deassign also updates that function's displays.
        /// </summary>
        private void ServerToRemoteClientAssignmentDisplayChanged(object sender, ValueEventArgs e)
        {
            var serverToClientSlotAssignmentValueEventArgs = e as PRIRORA.NetworkTypes.Connectivity.ServerToClientSlotAssignmentValueEventArgs;

            if (serverToClientSlotAssignmentValueEventArgs != null)
            {
                if (serverToClientSlotAssignmentValueEventArgs.SlotAssignmentCommand == SlotAssignmentCommand.DeassignFromSlot)
                {
                    s_trace.TraceEvent(TraceEventType.Information, 0,
                                               String.Format("AccessControlManager: Client disconnected - Resetting remote mapping for slot {0}.",
                                                             serverToClientSlotAssignmentValueEventArgs.SlotNumber));
                    //Clear Remote Access Control Levels for this FPP
                    AccessControlConfiguration.ResetRemoteMapping(serverToClientSlotAssignmentValueEventArgs.SlotNumber);

                    RemoteFppActiveAccessLevelFunction thisFunction;
                    if (remoteFppActiveAccessLevelFunctions.TryGetValue(serverToClientSlotAssignmentValueEventArgs.SlotNumber, out thisFunction))
                    {
                        // Reads the slot's entry after the reset, so displays show whatever level
                        // ResetRemoteMapping left for that slot.
                        thisFunction.SendToDisplays(new ActiveAccessControlLevelEventArgs(serverToClientSlotAssignmentValueEventArgs.SlotNumber,
                                                                                              AccessControlConfiguration.RemoteCurrentMappedAccessLevels[serverToClientSlotAssignmentValueEventArgs.SlotNumber].AccessControlValues));
                    }
                }
                else if (serverToClientSlotAssignmentValueEventArgs.SlotAssignmentCommand == SlotAssignmentCommand.AssignToSlot)
                {
                    //reset remote levels
                    s_trace.TraceEvent(TraceEventType.Information, 0,
                                               String.Format("AccessControlManager: Client connected - Resetting remote mapping for slot {0}.",
                                                             serverToClientSlotAssignmentValueEventArgs.SlotNumber));
                    
                    // On connect the mapping is reset but no display update is sent from here.
                    AccessControlConfiguration.ResetRemoteMapping(serverToClientSlotAssignmentValueEventArgs.SlotNumber);
                }
                else
                {
                    s_trace.TraceEvent(TraceEventType.Warning, 0,
                    String.Format("AccessControlManager:  unknown slot assignment command '{0}' for slot {1}.",
                                  serverToClientSlotAssignmentValueEventArgs.SlotAssignmentCommand.ToString(),
                                  serverToClientSlotAssignmentValueEventArgs.SlotNumber));
                }
            }
        }

        /// <summary>
        /// Serializes the whole configuration to the new file while holding the named mutex. Every
        /// failure, including a timeout, is logged and swallowed, so callers get no signal that the
        /// save did not happen. The finally block releases the mutex only when it was acquired.
        /// </summary>
        public void UpdateAccessControlConfigFile()
        {
            bool mutexTaken = false;
            try
            {
                // get exclusive access to file
                try
                {
                    mutexTaken = accessControlFileMutex.WaitOne(WaitForMutexTimeout);
                }
                catch (AbandonedMutexException)
                {
                    s_trace.TraceEvent(TraceEventType.Warning, 0, "UpdateAccessControlConfigFile: Mutex was abandoned.");
                    // Catching AbandonedMutexException still leaves this thread owning the mutex,
                    // so the flag is set and finally releases it.
                    mutexTaken = true; // we own it anyway
                }
                if (mutexTaken == true)
                {
                    s_trace.TraceEvent(TraceEventType.Information, 0, "AccessControlManager: Creating access control configuration file.");
                    FileSerializableObject<AccessControlConfiguration>.SerializeViaXmlSerializer(AccessControlConfiguration, AccessControlConfigurationFileName);
                }
                else
                {
                    // Thrown only so the catch below logs the timeout; it never leaves this
                    // method.
                    throw new TimeoutException("Timed out waiting for file mutex");
                }
            }
            catch (Exception ex)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "AccessControlManager: Failed with {0}", ex);
            }
            finally
            {
                if (mutexTaken)
                {
                    accessControlFileMutex.ReleaseMutex();
                }
            }
        }


        /// <summary>
        /// Function to load the access control configuration file from the Config directory.
        /// If this file doesn't exist, a default configuration is created and saved.
        /// </summary>
        private void LoadAccessControlConfigFile()
        {
            // Runs once from Initialise and holds the mutex for the whole load, including any
            // saves and the loaded events it raises. Those nested saves call WaitOne again on the
            // same thread. Mutex ownership is recursive, so the call returns at once and each
            // inner ReleaseMutex leaves the outer hold in place.
            bool mutexTaken = false;

            try
            {
                // CreateDirectory does nothing if the directory already exists, so this only
                // guarantees a place for the saves below.
                Directory.CreateDirectory(SystemFilePaths.ConfigFileDir);

                // get exclusive access to file
                try
                {
                    mutexTaken = accessControlFileMutex.WaitOne(WaitForMutexTimeout);
                    // Unlike the save path, a timeout here aborts the load into the catch. The
                    // catch builds defaults only if no configuration has been set yet.
                    if (mutexTaken == false)
                    {
                        throw new TimeoutException("Timeout waiting for exclusive access");
                    }
                }
                catch (AbandonedMutexException)
                {
                    s_trace.TraceEvent(TraceEventType.Warning, 0, "LoadAccessControlConfigFile: Mutex was abandoned.");
                    mutexTaken = true; // we own it anyway
                }
                
                bool loadedSuccessfully = false;
                if (File.Exists(AccessControlConfigurationFileName))
                {
                    s_trace.TraceEvent(TraceEventType.Information, 0, @"AccessControlManager: Loading access control configuration from file """ + AccessControlConfigurationFileName + @"""");
                    AccessControlConfiguration = FileSerializableObject<AccessControlConfiguration>.DeserializeViaXmlSerializer(AccessControlConfigurationFileName);

                    // A file that deserializes to null, or lacks either the level list or the
                    // local mappings, counts as not loaded. It falls through to defaults, which
                    // are then written over it.
                    if((AccessControlConfiguration?.AccessControlLevels == null) ||
                       (AccessControlConfiguration?.LocalCurrentMappedAccessLevels == null))
                    {
                        s_trace.TraceEvent(TraceEventType.Warning, 0, @"AccessControlManager: Unable to load configuration from file """ + AccessControlConfigurationFileName + @""". Defaults will be used.");
                    }
                    else
                    {
                        // Both repairs always run, because |= evaluates the right side even when
                        // the first returned true. The file is rewritten only if either repair
                        // changed something.
                        bool configChanged = this.AccessControlConfiguration.EnsureAdminHasAllFeaturesEnabled();
                        configChanged |= this.AccessControlConfiguration.EnsureFixedLevelsAreInOrder();
                        if (configChanged)
                        {
                            // save changes to file
                            UpdateAccessControlConfigFile();
                        }
                        loadedSuccessfully = true;
                    }
                }
                else if(File.Exists(AccessControlConfigFile))
                {
                    //Load old file and convert to new format
                    s_trace.TraceEvent(TraceEventType.Information, 0, @"AccessControlManager: Loading access control configuration from file """ + AccessControlConfigFile + @"""");
                    AccessControlConfig = FileSerializableObject<AccessControlConfig>.DeserializeViaXmlSerializer(AccessControlConfigFile);
                    // The legacy file counts as loaded only when both the descriptors and the FPP
                    // mapping are present. Otherwise defaults are used and the legacy file is left
                    // as it is.
                    loadedSuccessfully = AccessControlConfig?.AccessLevelDescriptors != null && AccessControlConfig?.FppToAccessLevelMapping != null;
                    if (loadedSuccessfully && AccessControlConfig != null)
                    {
                        // Admin features are repaired on the old object before conversion, so the
                        // converted levels start from the repaired set.
                        bool configChanged = AccessControlConfig.EnsureAdminHasAllFeaturesEnabled();
                        AccessControlConfiguration = new AccessControlConfiguration();
                        AccessControlConfiguration.CreateFromOldFormat(AccessControlConfig);
                        AccessControlConfiguration.EnsureFixedLevelsAreInOrder();

                        // After conversion the new file is written, and on the next start it takes
                        // precedence over the legacy one.
                        UpdateAccessControlConfigFile();
                    }
                }
                
                // Reached when neither file exists, or when the file found was incomplete.
                if(!loadedSuccessfully)
                {
                    // Default config
                    AccessControlConfiguration = new AccessControlConfiguration();
                    AccessControlConfiguration.InitialiseDefaults();
                    UpdateAccessControlConfigFile();
                }
                // Listeners are notified while the file mutex is still held.
                OnAccessControlConfigLoaded();
            }
            catch (Exception e)
            {
                // If the failure came after a configuration was assigned, that configuration is
                // kept and no event is raised here. Only a null configuration is replaced by
                // defaults, and those defaults are not saved.
                s_trace.TraceEvent(TraceEventType.Error, "Unable to load access control config file with {0}", e);
                if (AccessControlConfiguration == null)
                {
                    // Default config
                    AccessControlConfiguration = new AccessControlConfiguration();
                    AccessControlConfiguration.InitialiseDefaults();
                    OnAccessControlConfigLoaded();
                }
            }
            finally
            {
                if (mutexTaken)
                {
                    accessControlFileMutex.ReleaseMutex();
                }
            }
        }

        /// <summary>
        /// Raises the levels event, then one mapping event per surface index that lies within
        /// 1..Count of the matching mapping dictionary. For example, with local indices 1..8 and
        /// four local entries, only indices 1 to 4 are announced, looked up by those keys.
        /// </summary>
        protected void OnAccessControlConfigLoaded()
        {
            AccessControlConfigLevelsLoaded?.Invoke(this, new AccessControlLevelEventArgs(AccessControlConfiguration.AccessControlLevelValues.ToList()));
            
            foreach (int fppRegular in AssignerRegularityHelper.AllRegulars(AssignerRegularity.PerLocalAutomatedSurface))
            {
                if ((fppRegular >= 1) && (fppRegular <= AccessControlConfiguration.LocalCurrentMappedAccessLevels.Count))
                {
                    OnAccessControlConfigMappingsLoaded(AssignerRegularity.PerLocalAutomatedSurface, fppRegular, AccessControlConfiguration.LocalCurrentMappedAccessLevels[fppRegular]);
                }
            }

            foreach (int fppRegular in AssignerRegularityHelper.AllRegulars(AssignerRegularity.PerRemoteAutomatedSurface))
            {
                if ((fppRegular >= 1) && (fppRegular <= AccessControlConfiguration.RemoteCurrentMappedAccessLevels.Count))
                {
                    OnAccessControlConfigMappingsLoaded(AssignerRegularity.PerRemoteAutomatedSurface, fppRegular, AccessControlConfiguration.RemoteCurrentMappedAccessLevels[fppRegular]);
                }
            }

        }

        /// <summary>
        /// Wraps the level values for one index together with its regularity. Local and remote
        /// indices overlap, so the regularity is what lets handlers tell them apart.
        /// </summary>
        protected void OnAccessControlConfigMappingsLoaded(AssignerRegularity regularity, int fppRegular, AccessControlDetail accessControlDetail)
        {
            AccessControlConfigMappingsLoaded?.Invoke(this, new ActiveAccessControlLevelLoadedEventArgs(
                regularity,
                new ActiveAccessControlLevelEventArgs(
                    fppRegular,
                    accessControlDetail.AccessControlValues)));
        }
        #endregion

        #region Diagnostics
        /// <summary>
        /// Adds an "AccessCTrl" command level with two listing commands to the interpreter
        /// singleton.
        /// </summary>
        private static void CmdInitialiseAccessControl()
        {
            CmdLevel accessControlLevel = new CmdLevel(@"AccessCTrl", "Access Control Diagnostics");
            accessControlLevel.AddCmd(
                new Cmd(@"listaccessLEVELS", "shows the list of currently defined access levels)",
                    ListAccessControlLevels));
            accessControlLevel.AddCmd(
                new Cmd(@"listaccesslevelMAPPINGS", "shows mappings between FPPs and AccessLevel names)",
                    ListFppAccessControlMappings));

            Singleton<Interp>.Instance.AddCmd(accessControlLevel);
        }
        private static void ListAccessControlLevels()
        {
            Console.WriteLine(AccessControlManager.Instance.DumpAccessLevels());
        }

        private static void ListFppAccessControlMappings()
        {
            Console.WriteLine(Instance.DumpFppAccessLevelMappings());
        }

        /// <summary>
        /// Builds a text dump with one "FPP n: name" line per mapping, e.g. "FPP 2: Admin". Local
        /// entries are printed as found, while an empty remote map prints a placeholder line
        /// instead.
        /// </summary>
        public string DumpFppAccessLevelMappings()
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendLine("Local FPP Mappings:");
            foreach (var fppAccessLevel in this.AccessControlConfiguration.LocalCurrentMappedAccessLevels)
            {
                sb.AppendLine(
                    String.Format(
                        @"FPP {0}: {1}",
                        fppAccessLevel.Key,
                        fppAccessLevel.Value.Name));
            }
        

            sb.AppendLine();
            sb.AppendLine("Remote FPP Mappings:");
            if (this.AccessControlConfiguration.RemoteCurrentMappedAccessLevels.Count > 0)
            {
                foreach (var fppAccessLevel in this.AccessControlConfiguration.RemoteCurrentMappedAccessLevels)
                {
                    sb.AppendLine(
                        String.Format(
                            @"FPP {0}: {1}",
                            fppAccessLevel.Key,
                            fppAccessLevel.Value.Name));
                }
            }
            else
            {
                sb.AppendLine("No remote mappings currently set");
            }

            return sb.ToString();
        }

        
        /// <summary>
        /// One line per level, using each value object's ToString.
        /// </summary>
        public string DumpAccessLevels()
        {
            StringBuilder sb = new StringBuilder();
            foreach(var accessControlDetail in this.AccessControlConfiguration.AccessControlLevelValues)
            {
                sb.AppendLine(accessControlDetail.ToString());
            }

            return sb.ToString();
        }


        #endregion

    }

}
