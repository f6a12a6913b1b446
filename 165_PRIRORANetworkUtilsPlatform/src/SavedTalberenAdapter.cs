/*
 * Keeps one network connection name in an XML file in the config directory so it can be reused at
 * the next startup, and caches the last name loaded or saved in SavedAdapterName.
 * LoadConnectionName reads the file into that cache, and SaveConnectionName writes a new file only
 * when the name changes. Both methods log failures instead of throwing.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.NetworkUtils.Platform
{
    public class SavedTalberenAdapter
    {
        private const string MutexName = "Solid State Logic Saved NIC Name Data";
        private readonly SeverityTraceSource m_trace;
        private readonly string m_adapterSaveFilePath = Path.Combine(SystemFilePaths.ConfigFileDir, "SavedTalberenAdapter.xml");
        /// <summary>
        /// Empty until a load or save succeeds, and reset to empty when a save fails.
        /// </summary>
        private string m_savedAdapterName = "";
        
        public SavedTalberenAdapter(SeverityTraceSource trace)
        {
            m_trace = trace;
        }

        public string SavedAdapterName { get { return m_savedAdapterName; } }

        public bool LoadConnectionName()
        {
            // False when the file is missing or cannot be read, in which case the cached name is
            // left as it was.
            return LoadTheMemento() != null;
        }

        public void SaveConnectionName(string connectionName)
        {
            // Skips writing when the name matches the cached one or is blank, so repeated saves of
            // the same name touch the file only once.
            if (m_savedAdapterName.Equals(connectionName) || string.IsNullOrWhiteSpace(connectionName))
            {
                return;
            }
            var memento = new ConnectionInfoMemento{ConnectionName = connectionName, GuidStr = Guid.Empty.ToString()};
            SaveTheMemento(memento);
            m_trace.TraceEvent(TraceEventType.Information, 0, "Saved LAN adapter \"{0}\" for use next startup", memento.ConnectionName);
        }


        public class ConnectionInfoMemento : FileSerializableObject<ConnectionInfoMemento>
        {
            public ConnectionInfoMemento()
            {
            }

            public string ConnectionName { get; set; }
            public string GuidStr { get; set; }
        }
    

        private ConnectionInfoMemento LoadTheMemento()
        {
            try
            {
                ConnectionInfoMemento m = null;

                if (File.Exists(m_adapterSaveFilePath))
                {
                    // The cache is updated only after deserialisation succeeds.
                    m = FileSerializableObject<ConnectionInfoMemento>.DeserializeViaXmlSerializer(m_adapterSaveFilePath);
                    m_savedAdapterName = m.ConnectionName;
                }
                else
                {
                    m_trace.TraceEvent(TraceEventType.Verbose, 0, "ConnectionNameMemento: the file path \"" + m_adapterSaveFilePath + "\" was not found");
                }
                return m;
            }
            catch (Exception e)
            {
                m_trace.TraceEvent(TraceEventType.Error, 0, "ConnectionNameMemento: failed to load from file {0}", e);
                return null;
            }
        }


        private void SaveTheMemento(ConnectionInfoMemento memento)
        {
            try
            {
                FileSerializableObject<ConnectionInfoMemento>.SerializeViaXmlSerializer(memento, m_adapterSaveFilePath);
                m_savedAdapterName = memento.ConnectionName;
            }
            catch (Exception e)
            {
                m_trace.TraceEvent(TraceEventType.Error, 0, "SaveConnectionNameMemento: failed to save {0}", e);
                // Clearing the cache makes the next SaveConnectionName retry, even with the same
                // name.
                m_savedAdapterName = "";
            }
        }
    }
}
