/*
 * Keeps the last known configuration of each device that has config data, keyed by device id, and
 * persists it to DanteDeviceConfiguration.cfg through the XML serializer. Initialise loads the
 * file into memory and then starts a one-shot timer. Each timer pass rebuilds the configuration of
 * all devices, writes the file only when something differs or the previous write failed, and then
 * rearms the timer. The snapshot dictionary and the failure flag are accessed under syncRoot, so
 * TryRetrieveSnapshotDataLookup can be called from other threads while a pass runs.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;

using PRIRORA.WelveZo;
using PRIRORA.IODevice.Control;
using PRIRORA.IODevice.Parameter;
using PRIRORA.Severity;
using PRIRORA.TalbeVik;
using PRIRORA.UtilsLib;
using PRIRORA.IODevice;

namespace PRIRORA.TempestDante.IODevice.Snapshotting
{
    public class DanteDeviceConfigurationSnapshotter
    {
        #region Construction

        public static DanteDeviceConfigurationSnapshotter Instance
        {
            get { return instance.Value; }
        }

        private DanteDeviceConfigurationSnapshotter()
        {
        }

        private static readonly Lazy<DanteDeviceConfigurationSnapshotter> instance = new Lazy<DanteDeviceConfigurationSnapshotter>(() => new DanteDeviceConfigurationSnapshotter());

        #endregion

        /// <summary>
        /// Adds types that are passed to the XML serializer along with ConfigMemento, so it can
        /// read and write derived types of the stored mementos. The new types take effect from the
        /// next load or save. Asserts that neither the array nor any element is null.
        /// </summary>
        public static void AddKnownTypes(params Type[] types)
        {
            PriroraAssert.Assert(types != null);
            PriroraAssert.Assert(PriroraAssert.ForAll(types, t => t != null));

            lock (knownTypes)
            {
                knownTypes.AddRange(types);
            }
        }

        public static IEnumerable<Type> GetKnownTypes()
        {
            lock (knownTypes)
            {
                // A copy is returned, so a caller enumerating it after the lock is
                // released does not share it with AddKnownTypes.
                return knownTypes.ToArray();
            }
        }

        private static readonly HashSet<Type> knownTypes = new HashSet<Type>
        {
            typeof(ConfigMemento) 
        };

        private static string configFilePath = Path.Combine(SystemFilePaths.ConfigFileDir, "DanteDeviceConfiguration.cfg");
        
        /// <summary>
        /// Loading comes first so that the first timer pass compares devices against the file's
        /// contents. LoadFromFile clears the dictionary, so loading after a pass would discard that
        /// pass's snapshots.
        /// </summary>
        public void Initialise()
        {
            LoadFromFile();
            StartSaveTimer();
        }
        
        /// <summary>
        /// The timer has no period, so it fires once after saveInterval. OnSaveTimer rearms it when
        /// each pass ends, which means a pass starts 5 seconds after the previous one finished and
        /// passes do not overlap. If a timer already exists, this does nothing.
        /// </summary>
        private void StartSaveTimer()
        {
            if (saveTimer != null)
            {
                return; // Already started
            }
            
            traceSource.TraceEvent(TraceEventType.Verbose, 0, "Starting Dante Device Configuration save timer with duration {0}.", saveInterval);
            saveTimer = new Timer(OnSaveTimer, null, saveInterval, Timeout.InfiniteTimeSpan);
        }

        /// <summary>
        /// A pass already in progress still finishes. Because OnSaveTimer rearms only through this
        /// field, under the same lock, it schedules no further pass once the field is null.
        /// </summary>
        public void StopSaveTimer()
        {
            lock (syncRoot)
            {
                var localSaveTimer = saveTimer;
                if (localSaveTimer == null)
                {
                    return;
                }
                localSaveTimer.Dispose();
                saveTimer = null;
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread. Failures are logged and swallowed, so the finally block
        /// still rearms the timer and a failing write only delays the next attempt.
        /// </summary>
        private void OnSaveTimer(object state)
        {

            try
            {
                ThreadManager.AddAndSetDebugName("SolraLor.Snapshotting.DanteDeviceConfigurationSnapshotter");
                if (UpdateSnapshots())
                {
                    SaveToFile();
                }
            }
            catch (Exception e)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "Failed to save Dante Device Configuration to file because {0}", e);
            }
            finally
            {
                lock (syncRoot)
                {
                    var localSaveTimer = saveTimer;
                    localSaveTimer?.Change(saveInterval, Timeout.InfiniteTimeSpan);
                }
                ThreadManager.ClearDebugName();
            }
        }

        /// <summary>
        /// Returns true when the file needs rewriting. Example: the stored snapshot for device "A"
        /// has ConnectionPort 0 and the freshly built one has 5001, so Equals returns false, the
        /// entry is replaced and the result is true. Devices that no longer appear in AllDevices
        /// keep their last snapshot, and that snapshot stays in the file.
        /// </summary>
        private bool UpdateSnapshots()
        {
            bool hasChanged = false;

            lock (syncRoot)
            {
                // Seeding the result from saveFailed makes a pass retry the write after a failure
                // even when no device changed.
                hasChanged = saveFailed;
                foreach (var entry in DeviceDriverLookup.Instance.AllDevices)
                {
                    if (!entry.HasConfigData)
                    {
                        continue;
                    }

                    var configData = entry.BuildConfigData();
                    // A device seen for the first time counts as a change; otherwise the
                    // overridden Equals of the memento decides.
                    if (!snapshotsByDeviceId.ContainsKey(entry.DeviceId) || !configData.Equals(snapshotsByDeviceId[entry.DeviceId]))
                    {
                        snapshotsByDeviceId[entry.DeviceId] = configData;
                        hasChanged = true;
                    }
                }
            }
            return hasChanged;
        }

        private void LoadFromFile()
        {
            lock (syncRoot)
            {
                if (File.Exists(configFilePath))
                {
                    try
                    {
                        var configData = FileSerializableObject<ConfigMemento>.DeserializeViaXmlSerializer(configFilePath, GetKnownTypes().ToArray());
                        // The clear happens only after deserialization succeeds, so an unreadable
                        // file leaves the current entries untouched. A repeated DeviceId makes
                        // Dictionary.Add throw, and the entries read before it remain.
                        snapshotsByDeviceId.Clear();
                        configData.Data.ForEach(AddEntry);
                    }
                    catch (Exception e)
                    {
                        traceSource.TraceEvent(TraceEventType.Error, 0, "Failed to load Current snapshot from file because {0}", e);
                    }
                }
            }
        }

        private void SaveToFile()
        {
            lock (syncRoot)
            {
                try
                {
                    var arrayList = snapshotsByDeviceId.Select(entry => new ConfigEntryMemento
                    {
                        DeviceId = entry.Key,
                        Data = entry.Value
                    }).ToArray();
                    FileSerializableObject<ConfigMemento>.SerializeViaXmlSerializer(new ConfigMemento { DataVersion = ConfigMemento.CurrentVersion, Data = arrayList }, configFilePath, GetKnownTypes().ToArray());
                    // Cleared only after a successful write, so UpdateSnapshots keeps reporting a
                    // change until a write succeeds.
                    saveFailed = false;
                }
                catch (Exception e)
                {
                    traceSource.TraceEvent(TraceEventType.Error, 0, string.Format("Cannot save current snapshot to file: {0}", e));
                    // Rethrown so OnSaveTimer logs the failure as well. The snapshots stay in
                    // memory, and the next pass saves again.
                    saveFailed = true;
                    throw;
                }
            }
        }


        /// <summary>
        /// Returns the snapshot taken by the last pass or loaded from the file, or false if the
        /// device has none. A null deviceId makes TryGetValue throw ArgumentNullException.
        /// </summary>
        public bool TryRetrieveSnapshotDataLookup(string deviceId, out DanteDeviceConfigurationMemento deviceData)
        {
            lock (syncRoot)
            {
                return snapshotsByDeviceId.TryGetValue(deviceId, out deviceData);
            }
        }

        private void AddEntry(ConfigEntryMemento entry)
        {
            snapshotsByDeviceId.Add(entry.DeviceId, entry.Data);
        }


        #region Nested type: ConfigEntryMemento

        /// <summary>
        /// One device's record in the file. The public parameterless constructor and settable
        /// properties let XmlSerializer rebuild it.
        /// </summary>
        public class ConfigEntryMemento
        {
            #region Construction

            public ConfigEntryMemento()
            {
            }

            #endregion

            public string DeviceId { get; set; }

            public DanteDeviceConfigurationMemento Data { get; set; }
        }

        #endregion

        #region Nested type: ConfigMemento

        /// <summary>
        /// Root object of the file. Each setter asserts that it runs once, both when SaveToFile
        /// fills the object through an initializer and when the serializer sets it on load. A
        /// DataVersion of 0 or a null Data counts as unset.
        /// </summary>
        public class ConfigMemento : FileSerializableObject<ConfigMemento>
        {
            #region Construction

            internal ConfigMemento()
            {
            }

            #endregion

            public int DataVersion
            {
                get { return m_dataVersion; }
                set
                {
                    PriroraAssert.Assert(m_dataVersion == 0, "DataVersion has already been set.");
                    m_dataVersion = value;
                }
            }

            public ConfigEntryMemento[] Data
            {
                get { return m_data; }
                set
                {
                    PriroraAssert.Assert(m_data == null, "Data has already been set.");
                    m_data = value;
                }
            }

            public const int CurrentVersion = 1;
            private int m_dataVersion;
            private ConfigEntryMemento[] m_data;

        }

        #endregion

        private Timer saveTimer;
        private readonly TimeSpan saveInterval = TimeSpan.FromSeconds(5);
        /// <summary>
        /// Guards snapshotsByDeviceId and saveFailed, and guards the timer field in StopSaveTimer
        /// and OnSaveTimer.
        /// </summary>
        private readonly object syncRoot = new object();
        private readonly Dictionary<string, DanteDeviceConfigurationMemento> snapshotsByDeviceId = new Dictionary<string, DanteDeviceConfigurationMemento>();
        private bool saveFailed;

        private static readonly TraceSource traceSource = new SeverityTraceSource("IODevice.Snapshotting.DanteDeviceConfigurationSnapshotter", SourceLevels.Error);
    }
}
