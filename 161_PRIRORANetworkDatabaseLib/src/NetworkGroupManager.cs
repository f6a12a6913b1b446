using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Xml.Linq;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.NetworkDatabaseLib {
    /// <summary>
    /// Object that manages network group.
    /// </summary>
    public class NetworkGroupManager {
        private const string NetworkGroupFileName = "NetworkGroup.xml";

        /// <summary>
        /// Default network index for use when none available.
        /// </summary>
        public const int DefaultNetworkIndex = 1;

        /// <summary>
        /// Minimum valid network index.
        /// </summary>
        public const int MinimumNetworkIndex = 1;

        /// <summary>
        /// Maximum valid network index.
        /// </summary>
        public const int MaximumNetworkIndex = 3;

        /// <summary>
        /// Default machine rank.
        /// </summary>
        public const MachineRank DefaultMachineRank = MachineRank.StandAlone;

        /// <summary>
        /// Network Group file data.
        /// </summary>
        public class NetworkGroupInfo : FileSerializableObject<NetworkGroupInfo> {
            /// <summary>
            /// Current version of file.
            /// </summary>
            public const int CurrentInfoVersion = 4;

            /// <summary>
            /// Empty ctor.
            /// </summary>
            public NetworkGroupInfo() {
            }

            /// <summary>
            /// Gets the version the file format.
            /// Used in case we need to update in the future.
            /// </summary>
            public int InfoVersion { get; set; }

            /// <summary>
            /// Network group for software.
            /// </summary>
            public string NetworkGroup { get; set; }

            /// <summary>
            /// Password for additional security. Currently not used.
            /// </summary>
            public string Password { get; set; }

            /// <summary>
            /// Gets or sets the INetwork index to use when multiple INetwork objects of the same ComponentType are on the same machine.
            /// </summary>
            public int NetworkIndex { get; set; }

            /// <summary>
            /// Gets or sets if this machine is part of the main control surface.
            /// </summary>
            public bool PartOfMainControlSurface { get; set; }

            /// <summary>
            /// Gets or sets the name of the machine rank for this machine.
            /// </summary>
            public string MachineRankName { get; set; }

            /// <summary>
            /// Gets or sets list of machine resolve info which overrides the default resolution behaviour.
            /// </summary>
            public List<ResolveInfo> MachineResolution { get; set; }
        }

        /// <summary>
        /// Information that can be used to override resolution behaviour.
        /// </summary>
        public class ResolveInfo {
            /// <summary>
            /// ctors.
            /// </summary>
            public ResolveInfo() {
            }

            /// <summary>
            /// Gets or sets the NetworkComponentType names.
            /// </summary>
            public List<string> AppliesTo { get; set; }

            /// <summary>
            /// The NetworkComponentType this data should override.
            /// 
            /// There are two ways we use the data:
            ///     1.  A list of more than on is specified:
            ///         Resolution will occur in the order listed until a manager
            ///         for any is found.
            /// 	
            ///	    2.	More than one name is specified:
            ///         Resolution will occur in the order listed until a manager
            ///         for any is found.
            /// 	
            ///	Combinations:
            ///	 "A1" -> ["B2", "B3"]
            ///      For the purpose of resolution, A1 will be treated the same as if it was requesting B1. B1 is
            ///      ignored and B2 tried first. If B3 is not found, A1 matches nothing and processing goes on to
            ///      the next component in the list passed into Network.Resolve.
            /// 
            ///	 ["A1", "A2", "A3"] -> "B2"
            ///      If asking for any of A1, A2 or A3, B2 will be returned. A3 will be checked for first and then,
            ///      depending on whether it's found, A2 and A1 in that order. If B2 is not found, A1-3 match nothing
            ///      and processing goes on to the next component in the list passed into Network.Resolve.
            /// 	
            ///	 ["A1", "A2", "A3"] -> ["B1", "B2", "B3"]
            ///      If asking for any of A1, A2 or A3, the result will be B1, B2 or B3 depending what is found.
            ///      A3 -> B3 will be tried and, if not found, A2 -> B2. There may be multiple instances of A2/B2
            ///      found but only the one specified in the configured network index will be returned.
            ///      If neither B3 or B2 are found, A1-3 match nothing and processing goes on to the next component
            ///      in the list passed into Network.Resolve.
            /// </summary>
            public string NetworkComponentTypeName { get; set; }

            /// <summary>
            /// Gets or sets data that determines where to get the named NetworkComponent from.
            /// </summary>
            public List<string> MachineRankNames { get; set; }

            /// <summary>
            /// Gets or sets the network index to override the one specified in the file.
            /// </summary>
            public int NetworkIndex { get; set; }
        }

        /// <summary>
        /// Data to describe resolving one type of NetworkComponent.
        /// </summary>
        public class ResolveData {
            /// <summary>
            /// ctors.
            /// </summary>
            /// <param name="networkComponentType"></param>
            /// <param name="machineRanks"></param>
            /// <param name="networkIndex"></param>
            public ResolveData(NetworkComponentType networkComponentType, HashSet<MachineRank> machineRanks, int networkIndex) {
                NetworkComponentType = networkComponentType;
                MachineRanks = machineRanks;
                NetworkIndex = networkIndex;
            }

            /// <summary>
            /// Gets the NetworkComponentType to resolve.
            /// </summary>
            public NetworkComponentType NetworkComponentType { get; }

            /// <summary>
            /// Gets the MachineRanks to look on in order.
            /// </summary>
            public HashSet<MachineRank> MachineRanks { get; }

            /// <summary>
            /// Gets the network index to resolve.
            /// </summary>
            public int NetworkIndex { get; }
        }

        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("NetworkGroupManager", System.Diagnostics.SourceLevels.Verbose);

        /// <summary>
        /// Runs once before the singleton is built, so later reads and writes of the config file
        /// never fail for a missing directory. A failure is only traced and the load or create
        /// reports its own error later.
        /// </summary>
        static NetworkGroupManager() {
            try {
                Directory.CreateDirectory(SystemFilePaths.ConfigFileDir);
            } catch( Exception ex ) {
                s_trace.TraceEvent(System.Diagnostics.TraceEventType.Error, "Unable to create config file directory with {0}", ex);
            }
        }

        #region Singleton
        /// <summary>
        /// Lazy&lt;T&gt; with the default constructor is thread safe by default, so only one
        /// NetworkGroupManager exists even when first used from several threads.
        /// </summary>
        private static readonly Lazy<NetworkGroupManager> s_lazy = new Lazy<NetworkGroupManager>();

        /// <summary>
        /// Singleton instance of the object.
        /// </summary>
        public static NetworkGroupManager Instance => s_lazy.Value;
        #endregion

        private string NetworkGroupFilePath() => Path.Combine(SystemFilePaths.ConfigFileDir, NetworkGroupFileName);

        private string m_networkGroup;

        /// <summary>
        /// These start as the defaults and are only overwritten by fields the file's InfoVersion
        /// says it carries, so an older file leaves the newer settings at these values.
        /// </summary>
        private int m_networkIndex = DefaultNetworkIndex;
        private bool m_partOfMainControlSurface = UtilsLib.ProcessUtil.IsRunningOnWindowsEmbedded;
        private MachineRank m_machineRank = DefaultMachineRank;
        private bool m_loadedNetworkGroupFile;
        /// <summary>
        /// Stays null unless a version 4 file yields at least one entry that applies to this
        /// component, so callers must treat null as no overrides.
        /// </summary>
        private List<ResolveData> m_loadeResolveData;
        private readonly object m_networkGroupLock = new object();

        /// <summary>
        /// Reads the shared config under a machine-wide named mutex so that several processes never
        /// read a half-written file or each create their own default group at once.
        /// </summary>
        private void LoadNetworkGroupFromFile() {
            try {
                // The name is global across processes; every process that loads or creates this
                // file must use the same name for the exclusion to hold.
                using( var mutex = new System.Threading.Mutex(false, "Contoso Network Group Load") ) {
                    bool hasHandle = false;
                    try {
                        try {
                            // Waits at most 5 seconds; a timeout is thrown and lands in the outer
                            // catch, which leaves the network group null.
                            hasHandle = mutex.WaitOne(5000, false);
                            if( hasHandle == false ) {
                                throw new TimeoutException("Timeout waiting for exclusive access");
                            }
                        } catch( System.Threading.AbandonedMutexException ) {
                            s_trace.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0, "LoadNetworkGroupFromFile: Mutex was abandoned.");
                            // Mutex was abandoned in another process, it will still get aquired.
                            hasHandle = true;
                        }

                        if( File.Exists(NetworkGroupFilePath()) ) {
                            var sourceFileName = NetworkGroupFilePath();
                            var networkGroupInfo = NetworkGroupInfo.DeserializeViaXmlSerializer(sourceFileName);
                            m_networkGroup = networkGroupInfo.NetworkGroup;
                            s_trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "LoadNetworkGroupFromFile: Loaded Network Group \"" + networkGroupInfo.NetworkGroup + "\" from file \"" + sourceFileName + "\"");

                            // Each version block below adds to the previous ones, so a version 3
                            // file sets the index, surface flag and rank but no resolve data.
                            if( networkGroupInfo.InfoVersion <= 1 ) {
                                // Default values.
                                s_trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "LoadNetworkGroupFromFile: Version is {0} so NetworkIndex and PartOfMainControlSurface will have default values", networkGroupInfo.InfoVersion);
                            }
                            if( networkGroupInfo.InfoVersion >= 2 ) {
                                m_networkIndex = networkGroupInfo.NetworkIndex;
                                // Same range as MinimumNetworkIndex and MaximumNetworkIndex; e.g.
                                // a file value of 0 or 4 becomes 1.
                                if( m_networkIndex < 1 || m_networkIndex > 3 ) {
                                    s_trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "LoadNetworkGroupFromFile: Bad network index ({0}) read from file. Defaulting to {1}", m_networkIndex, DefaultNetworkIndex);
                                    m_networkIndex = DefaultNetworkIndex;
                                }
                                m_partOfMainControlSurface = networkGroupInfo.PartOfMainControlSurface;
                            }
                            if( networkGroupInfo.InfoVersion >= 3 ) {
                                // Enum.TryParse is case sensitive here, so "main" fails and the
                                // rank falls back to StandAlone, while a numeric string such as
                                // "7" parses even if no member has that value.
                                if( Enum.TryParse(networkGroupInfo.MachineRankName, out MachineRank rank) ) {
                                    m_machineRank = rank;
                                } else {
                                    s_trace.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0, "LoadNetworkGroupFromFile: Bad MachineRankName (\"{0}\") in file, defaulting to {1}", networkGroupInfo.MachineRankName, DefaultMachineRank);
                                    m_machineRank = DefaultMachineRank;
                                }
                            }
                            if( networkGroupInfo.InfoVersion >= 4 ) {
                                if( networkGroupInfo.MachineResolution != null ) {
                                    foreach( var resolveInfo in networkGroupInfo.MachineResolution ) {
                                        var appliesTo = new HashSet<NetworkComponentType>();
                                        foreach( var networkComponentTypeName in resolveInfo.AppliesTo ) {
                                            if( Enum.TryParse(networkComponentTypeName, out NetworkComponentType componentType) ) {
                                                appliesTo.Add(componentType);
                                            } else {
                                                s_trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "LoadNetworkGroupFromFile: Bad name for NetworkComponetType (\"" + networkComponentTypeName + "\") in MachineResolution data's AppliesTo.");
                                            }
                                        }
                                        // Only entries whose AppliesTo names this process's own
                                        // component type are kept; entries for other components
                                        // are skipped without a trace.
                                        if( appliesTo.Contains(NetworkDatabase.Instance.ComponentType) ) {
                                            if( !Enum.TryParse(resolveInfo.NetworkComponentTypeName, out NetworkComponentType name) ) {
                                                s_trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "LoadNetworkGroupFromFile: Bad NetworkComponentTypeName (\"" + resolveInfo.NetworkComponentTypeName + "\") in MachineResolution data.");
                                            } else {
                                                // A HashSet drops duplicate rank names.
                                                var ranks = new HashSet<MachineRank>();
                                                foreach( var machineRankName in resolveInfo.MachineRankNames ) {
                                                    if( Enum.TryParse(machineRankName, out MachineRank machineRank) ) {
                                                        ranks.Add(machineRank);
                                                    } else {
                                                        s_trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "LoadNetworkGroupFromFile: Bad name for MachineRankName (\"" + machineRankName + "\") in MachineResolution data's MachineRankNames.");
                                                    }
                                                }
                                                // An entry is kept only with at least one valid rank
                                                // and an index from 1 to 3; otherwise the whole
                                                // entry is dropped and traced.
                                                if( ranks.Count == 0 ) {
                                                    s_trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "LoadNetworkGroupFromFile: No valid MachineRankNames found in MachineResolution data's MachineRankNames.");
                                                } else if( resolveInfo.NetworkIndex < MinimumNetworkIndex || resolveInfo.NetworkIndex > MaximumNetworkIndex ) {
                                                    s_trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "LoadNetworkGroupFromFile: " + string.Format("Bad Network Index ({0}) in MahineResolution data.", resolveInfo.NetworkIndex));
                                                } else {
                                                    s_trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "LoadNetworkGroupFromFile: " + string.Format("Read resolve data from file: Component type:{0} Ranks:{1} Network index:{2}", name, ranks.AsString(), resolveInfo.NetworkIndex));
                                                    if( m_loadeResolveData == null ) {
                                                        m_loadeResolveData = new List<ResolveData>();
                                                    }
                                                    m_loadeResolveData.Add(new ResolveData(name, ranks, resolveInfo.NetworkIndex));
                                                }
                                            }
                                        }
                                    }
                                } else {
                                    s_trace.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "LoadNetworkGroupFromFile: No MachineResolution data.");
                                }
                            }
                        } else {
                            // No file means first run on this machine, so a new group is made and
                            // written; this happens inside the mutex so two processes cannot write
                            // different groups.
                            CreateDefaultFile();
                        }

                    } finally {
                        // Only release what was acquired; ReleaseMutex on a mutex not owned
                        // throws.
                        if( hasHandle ) {
                            mutex.ReleaseMutex();
                        }
                    }
                }
            } catch( Exception ex ) {
                // A null group is the failure signal that GetNetworkGroup and NetworkGroupValid
                // report.
                m_networkGroup = null;
                s_trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "LoadNetworkGroupFromFile: Failed to load Network Group from file: {0}", ex);
                // Whether the error is rethrown depends on process policy; otherwise loading
                // continues with defaults and is not retried, since the loaded flag is still set.
                if( ProcessUtil.UnhandledExceptionsTerminateProcess ) {
                    throw;
                }
            }
        }

        private void CreateDefaultFile() {
            // A new GUID means a fresh machine never joins an existing console until its file is
            // edited to share a group.
            m_networkGroup = Guid.NewGuid().ToString();
            var network = new NetworkGroupInfo {
                InfoVersion = NetworkGroupInfo.CurrentInfoVersion,
                NetworkGroup = m_networkGroup,
                Password = "PASSWORD_PLACEHOLDER",
                NetworkIndex = DefaultNetworkIndex,
                PartOfMainControlSurface = UtilsLib.ProcessUtil.IsRunningOnWindowsEmbedded,
                MachineRankName = DefaultMachineRank.ToString(),
                MachineResolution = new List<ResolveInfo> {
                    new ResolveInfo {
                        // This example entry is written only to be commented out below, so a
                        // default file never changes resolution.
                        AppliesTo = new List<string> { NetworkComponentType.BroadcastFrontPanel.ToString(), NetworkComponentType.BroadcastSetupMenu.ToString() },
                        NetworkComponentTypeName = NetworkComponentType.BroadcastMeterBridgeController.ToString(),
                        MachineRankNames = new List<string> { MachineRank.Member.ToString() },
                        NetworkIndex = 2
                    }
                }
            };
            try {
                // If the plain file cannot be written the error propagates; the comment and
                // permission steps need the file to exist.
                FileSerializableObject<NetworkGroupInfo>.SerializeViaXmlSerializer(network, NetworkGroupFilePath());
            } catch( Exception ex ) {
                s_trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, string.Format("Cannot create network group file: {0}", ex));
                throw;
            }

            // Add some comments.
            try {
                // The file is loaded back and rewritten so XML comments can be placed next to the
                // serialized elements, which XmlSerializer cannot emit.
                XDocument doc = XDocument.Load(NetworkGroupFilePath());
                // Add before:
                doc.Root?.Element("NetworkGroup")?.AddBeforeSelf(new XComment("Machines with the same NetworkGroup are considered to be part of the same console."));
                doc.Root?.Element("Password")?.AddBeforeSelf(new XComment("Password not currently used."));
                doc.Root?.Element("NetworkIndex")?.AddBeforeSelf(new XComment("Index of machine. Main FPP should have index 1, member FPPs 2,3. Meter bridges 1,2,3."));
                doc.Root?.Element("PartOfMainControlSurface")?.AddBeforeSelf(new XComment("Indicates if machine is part of main control surface."));
                doc.Root?.Element("MachineRankName")?.AddBeforeSelf(new XComment("Either 'Main', 'Member' or 'StandAlone'. In a multi FPP system the should be only one 'Main', all others 'Member'"));

                // Replace with other XML pasted into comment
                var machineResolution = doc.Root?.Element("MachineResolution");
                machineResolution?.AddBeforeSelf(new XComment("The MachineResolution node can be used to specify how endpoints we resolve by network group are handled, overriding the default behaviour."));
                machineResolution?.AddBeforeSelf(new XComment("For instance, uncommenting the example below on a broadcast FPP will cause it to look for the second meter bridge"));
                // Replacing the element with a comment holding its XML turns the example off while
                // keeping it for a user to uncomment.
                machineResolution?.ReplaceWith(new XComment(machineResolution.ToString()));
                doc.Save(NetworkGroupFilePath());
            } catch( Exception ex ) {
                s_trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, string.Format("CreateDefaultFile: Error commenting out machine resolution: {0}", ex));
                if( ProcessUtil.UnhandledExceptionsTerminateProcess ) {
                    throw;
                }
            }
            // Runs last, after the final save, so the access rule applies to the file as finally
            // written.
            try {
                // Make writeable by any user - otherwise only the one who created the object can write to the file.
                var everyone = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
                var fileSecurity = File.GetAccessControl(NetworkGroupFilePath());
                // Adds Modify for the world SID so any user can change the shared file.
                fileSecurity.AddAccessRule(new FileSystemAccessRule(everyone, FileSystemRights.Modify, AccessControlType.Allow));
                File.SetAccessControl(NetworkGroupFilePath(), fileSecurity);
            } catch( Exception ex ) {
                s_trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "CreateDefaultFile: Error making file writeable by all users: {0}", ex);
                if( ProcessUtil.UnhandledExceptionsTerminateProcess ) {
                    throw;
                }
            }
        }

        /// <summary>
        /// Loads data from XML file in app data if not done before.
        /// </summary>
        private void CheckLoadNetworkGroupFile() {
            // Make thread safe.
            lock( m_networkGroupLock ) {
                // The flag is set even when loading failed, so a failed load is never retried in
                // this process.
                if( !m_loadedNetworkGroupFile ) {
                    LoadNetworkGroupFromFile();
                    m_loadedNetworkGroupFile = true;
                }
            }
        }

        /// <summary>
        /// Gets the current network group.
        /// Returns null if something went wrong - should not happen!
        /// </summary>
        /// <returns></returns>
        public string GetNetworkGroup() {
            // The lock is taken again inside CheckLoadNetworkGroupFile; Monitor locks are
            // reentrant so this does not deadlock.
            lock( m_networkGroupLock ) {
                CheckLoadNetworkGroupFile();
                return m_networkGroup;
            }
        }

        /// <summary>
        /// Gets the current network index.
        /// </summary>
        /// <returns></returns>
        public int GetNetworkIndex() {
            lock( m_networkGroupLock ) {
                CheckLoadNetworkGroupFile();
                return m_networkIndex;
            }
        }

        /// <summary>
        /// Gets if data says this object is part of main control surface.
        /// </summary>
        /// <returns></returns>
        public bool GetPartOfMainControlSurface() {
            lock( m_networkGroupLock ) {
                CheckLoadNetworkGroupFile();
                return m_partOfMainControlSurface;
            }
        }

        /// <summary>
        /// Gets the machine rank.
        /// </summary>
        /// <returns></returns>
        public MachineRank GetMachineRank() {
            lock( m_networkGroupLock ) {
                CheckLoadNetworkGroupFile();
                return m_machineRank;
            }
        }

        /// <summary>
        /// Returns true if this machine is part of a multi FPP system.
        /// 'Main' and 'Member' are part of a multi FPP system but 'Backup' and 'StandAlone' are not.
        /// </summary>
        /// <returns></returns>
        public bool PartOfMultiFppSystem() {
            // Backup, StandAlone and Unknown all give false.
            var rank = GetMachineRank();
            return rank == MachineRank.Main || rank == MachineRank.Member;
        }

        /// <summary>
        /// Gets a (shared) read only list of the loaded resolve data
        /// if any.
        /// </summary>
        /// <returns></returns>
        public IReadOnlyList<ResolveData> GetResolveData() {
            lock( m_networkGroupLock ) {
                CheckLoadNetworkGroupFile();
                // Returns null when there is no resolve data; the wrapper shares the live list
                // rather than a copy.
                return m_loadeResolveData?.AsReadOnly();
            }
        }

        /// <summary>
        /// Convenience method to see if we are allowed to shutdown this machine.
        /// </summary>
        /// <returns></returns>
        public bool CanPerformSelfShutdown() {
            // Unknown gives false in each of these rank checks, as no branch names it.
            var rank = GetMachineRank();
            return rank == MachineRank.Main || rank == MachineRank.StandAlone;
        }

        /// <summary>
        /// Convenience method to see if we are allowed to shutdown a different machine.
        /// i.e. allow us to shutdown the 'Member' FPP's if this is a 'Backup'.
        /// </summary>
        /// <returns></returns>
        public bool CanPerformRemoteShutdown() {
            var rank = GetMachineRank();
            // Whatever the rank, a machine not on the main control surface never shuts down
            // another machine.
            if( !GetPartOfMainControlSurface() ) {
                return false;
            }
            return rank == MachineRank.Member || rank == MachineRank.Backup;
        }

        /// <summary>
        /// Convenience method to see if we are allowed to shutdown other
        /// machines of a multi-component system.
        /// </summary>
        /// <returns></returns>
        public bool CanRequestRemoteShutdown() {
            var rank = GetMachineRank();
            return rank == MachineRank.Main || rank == MachineRank.StandAlone;
        }

        /// <summary>
        /// Convenience method to see if we should request logs of other machines of a multi-component
        /// </summary>
        /// <returns></returns>
        public bool CanRequestRemoteLogs() {
            var rank = GetMachineRank();
            return rank == MachineRank.Main || rank == MachineRank.StandAlone;
        }

        /// <summary>
        /// Convenience method to see if we are allowed to delete our logs.
        /// </summary>
        /// <returns></returns>
        public bool ShouldDeleteRemoteLogs() {
            var rank = GetMachineRank();
            return rank == MachineRank.Member || rank == MachineRank.Backup;
        }

        /// <summary>
        /// Returns true if the network group is not blank otherwise false.
        /// Not normally used.
        /// </summary>
        /// <returns></returns>
        public bool NetworkGroupValid() {
            // Whitespace-only counts as invalid as well as null, which a failed load leaves.
            return !string.IsNullOrWhiteSpace(GetNetworkGroup());
        }
    }
}
