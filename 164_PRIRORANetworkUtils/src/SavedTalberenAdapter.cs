/*
 * Stores the connection name of one adapter in an XML file in the config directory so it can be
 * read again on the next run. LoadConnectionName reads the file into SavedAdapterName.
 * SaveConnectionName writes the file unless the name is blank or equals the name already held, so
 * it can see a stored name only after a load. The held name starts empty, is set after each
 * successful load or save, and is cleared when a save fails.
 */
using System;
using System.Diagnostics;
using System.IO;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.NetworkUtils
{
    /// <summary>
    /// A repository for the connection name of the most recently used LAN adapter.
    /// </summary>
    public class SavedTalberenAdapter
    {
        private const string MutexName = @"Northwind Audio Saved NIC Name Data";
        /// <summary>
        /// The path is built once per instance from SystemFilePaths.ConfigFileDir.
        /// </summary>
        private readonly string m_adapterSaveFilePath = Path.Combine(SystemFilePaths.ConfigFileDir, "SavedTalberenAdapter.xml");

        /// <summary>
        /// Starts empty; only LoadTheMemento and SaveTheMemento change it.
        /// </summary>
        private string m_savedAdapterName = "";

        private readonly SeverityTraceSource m_trace;

        public SavedTalberenAdapter(SeverityTraceSource trace)
        {
            m_trace = trace;
        }

        public string SavedAdapterName
        {
            get { return m_savedAdapterName; }
        }

        /// <summary>
        /// Loads the saved connection name and Guid
        /// </summary>
        public bool LoadConnectionName()
        {
            // False when the file does not exist or reading it threw; true when a memento was
            // read.
            bool worked = LoadTheMemento() != null;
            return worked;
        }

        /// <summary>
        /// Saves the connection name and guid of an adapter that we loaded.
        /// </summary>
        /// <param name="connectionName"></param>
        public void SaveConnectionName(string connectionName)
        {
            // string.Equals is ordinal, so a name that differs only in case is saved again.
            if (m_savedAdapterName.Equals(connectionName) || string.IsNullOrWhiteSpace(connectionName))
                return; // don't keep saving the same name

            var memento = new ConnectionInfoMemento {ConnectionName = connectionName, GuidStr = Guid.Empty.ToString()};
            SaveTheMemento(memento);
            m_trace.TraceEvent(TraceEventType.Information, 0, "Saved LAN adapter \"{0}\" for use next startup", memento.ConnectionName);
        }

        /// <summary>
        /// Loads the memento from the file.
        /// </summary>
        /// <returns></returns>
        private ConnectionInfoMemento LoadTheMemento()
        {
            try
            {
                ConnectionInfoMemento memento = null;

                // A missing file leaves the held name unchanged and returns null.
                if (File.Exists(m_adapterSaveFilePath))
                {
                    memento = FileSerializableObject<ConnectionInfoMemento>.DeserializeViaXmlSerializer(m_adapterSaveFilePath);
                    m_savedAdapterName = memento.ConnectionName;
                }
                else
                {
                    m_trace.TraceEvent(TraceEventType.Verbose, 0, "ConnectionNameMemento: the file path \"" + m_adapterSaveFilePath + "\" was not found");
                }

                return memento;
            }
            catch (Exception e)
            {
                m_trace.TraceEvent(TraceEventType.Error, 0, "ConnectionNameMemento: failed to load from file {0}", e);
                return null;
            }
        }

        /// <summary>
        /// Saves the memento to the file.
        /// </summary>
        /// <param name="memento"></param>
        private void SaveTheMemento(ConnectionInfoMemento memento)
        {
            try
            {
                FileSerializableObject<ConnectionInfoMemento>.SerializeViaXmlSerializer(memento, m_adapterSaveFilePath);
                // The held name is updated only after the write returns, so it matches the file on
                // success.
                m_savedAdapterName = memento.ConnectionName;
            }
            catch (Exception e)
            {
                m_trace.TraceEvent(TraceEventType.Error, 0, "SaveConnectionNameMemento: failed to save {0}", e);
                // Clearing the name after a failure means the next save of the same name is not
                // skipped and is tried again.
                m_savedAdapterName = "";
            }
        }

        /////////////////////////////////////////////////
        // Memento class for serialization.
        /////////////////////////////////////////////////

        public class ConnectionInfoMemento : FileSerializableObject<ConnectionInfoMemento>
        {
            /// <summary>
            /// Public get and set let XmlSerializer write and read this property.
            /// </summary>
            public string ConnectionName { get; set; }

            public string GuidStr { get; set; }
        }
    }
}
