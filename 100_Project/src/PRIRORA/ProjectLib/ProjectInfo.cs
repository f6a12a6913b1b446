/*
 * Holds the serialized state of a saved project: its path, identity Guid, format version, save
 * count, clients, hardware and software version strings. The path is also wrapped in a cached
 * FileInfo that is not serialized, so both constructors and OnDeserialized rebuild it from
 * m_curfilePath. After loading, OnDeserialized replaces missing lists with empty ones and, for
 * older minor versions, derives the system model from the hardware details. Equality and hashing
 * combine the full path and the Guid. Three formatters render the fields for display, logging and
 * diagnostics.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Text;
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen;
using PRIRORA.UtilsLib;

namespace PRIRORA.ProjectLib
{
    /// <summary>
    /// ProjectInfo is the central project class, as it contains all the information 
    /// to be saved in the project file. Note that ProjectInfo contains all other classes.
    /// </summary>
    [Serializable()]
    public class ProjectInfo : FileSerializableObject<ProjectInfo>
    {
        /// <summary>
        /// New instances take these values through the field initializers below, and the copy
        /// constructor takes them from its source.
        /// </summary>
        public const int CurrentProjMajorVersion = 4;
        public const int CurrentProjMinorVersion = 1;

        #region Private Fields

        // not serialized - cached wrapper for a FileInfo
        [NonSerialized()]
        private FileInfo wrapperCache;
        // These are serialized and should not change names or namespace:
        private readonly string m_curfilePath;
        /// <summary>
        /// Guid.Empty when the project has no path, otherwise a fresh Guid. Equals compares it
        /// together with FullPath.
        /// </summary>
        private readonly Guid m_guid;
        private readonly int m_majorVersion = CurrentProjMajorVersion;
        private readonly int m_minorVersion = CurrentProjMinorVersion;
        private int m_saveCount;
        // These members are added later and are optional
        [OptionalField]
        private List<ClientInfo> m_clients;
        /// <summary>
        /// Older files lack this field and load it as null, which OnDeserialized replaces with an
        /// empty list.
        /// </summary>
        [OptionalField]
        private List<ProxyClientDetails> m_proxyClients = new List<ProxyClientDetails>();
        [OptionalField]
        private HardwareConfiguration m_hardware;
        [OptionalField]
        private Model m_systemModel;
        [OptionalField]
        private bool m_isSystemTemplate;
        [OptionalField]
        private string m_allSoftwareVersions;
        [OptionalField]
        private string m_controlSoftwareVersion;
        [OptionalField]
        private string m_dspSoftwareVersion;
        [OptionalField]
        private string m_firmwareVersion;

        #endregion

        #region Constructors

        /// <summary>
        /// A null, empty or whitespace path gives an empty identity: Guid.Empty, a path of "" and
        /// no FileInfo. Any other path gets a new Guid on each call, so two objects built from the
        /// same path are not Equal.
        /// </summary>
        public ProjectInfo(string projPath)
        {
            try
            {
                // fill in tombstones or create new values:
                SetDefaults();
                if (string.IsNullOrWhiteSpace(projPath))
                {
                    wrapperCache = null;
                    m_guid = Guid.Empty;
                    m_curfilePath = "";
                }
                else
                {
                    m_curfilePath = projPath;
                    wrapperCache = new FileInfo(projPath);
                    m_guid = Guid.NewGuid();
                }
            }
            catch
            {
                // Reached when the FileInfo constructor rejects the path, for example because it
                // contains invalid characters. The object falls back to the same empty identity as
                // a blank path, and the defaults already set by SetDefaults stay in place.
                wrapperCache = null;
                m_guid = Guid.Empty;
                m_curfilePath = "";
            }
        }

        /// <summary>
        /// The lists and the hardware object are copied by reference, so the copy and the source
        /// share them. Adding a client through one adds it to both.
        /// </summary>
        public ProjectInfo(ProjectInfo p)
        {
            try
            {
                // When the source has an empty path, new FileInfo("") throws ArgumentException,
                // and the catch leaves the cache null.
                wrapperCache = new FileInfo(p.m_curfilePath);
            }
            catch
            {
                wrapperCache = null;
            }
            m_guid = p.m_guid;
            m_saveCount = p.m_saveCount;
            m_majorVersion = p.m_majorVersion;
            m_minorVersion = p.m_minorVersion;
            m_curfilePath = p.m_curfilePath;
            m_clients = p.m_clients;
            m_proxyClients = p.m_proxyClients;
            m_hardware = p.m_hardware;
            m_systemModel = p.m_systemModel;
            m_isSystemTemplate = p.m_isSystemTemplate;
            m_allSoftwareVersions = p.m_allSoftwareVersions;
            m_controlSoftwareVersion = p.m_controlSoftwareVersion;
            m_dspSoftwareVersion = p.m_dspSoftwareVersion;
            m_firmwareVersion = p.m_firmwareVersion;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Returns "" when no FileInfo exists, that is, when the path was blank or invalid.
        /// </summary>
        public string Name
        {
            get { return wrapperCache == null ? "" : wrapperCache.Name; }
        }

        public int SaveCount
        {
            get { return m_saveCount; }
            set { m_saveCount = value; }
        }

        public int MajorVersion
        {
            get { return m_majorVersion; }
        }

        public int MinorVersion
        {
            get { return m_minorVersion; }
        }

        public List<ClientInfo> Clients
        {
            get { return m_clients; }
            set { m_clients = value; }
        }

        public List<ProxyClientDetails> ProxyClients
        {
            get { return m_proxyClients; }
            set { m_proxyClients = value; }
        }

        public HardwareConfiguration Hardware
        {
            get { return m_hardware; }
            set { m_hardware = value; }
        }
        public Model SystemModel
        {
            get { return m_systemModel; }
            set { m_systemModel = value; }
        }
        public string SystemSoftwareVersion
        {
            get { return m_allSoftwareVersions; }
            set { m_allSoftwareVersions = value; }
        }
        public bool IsSystemTemplate
        {
            get { return m_isSystemTemplate; }
            set { m_isSystemTemplate = value; }
        }
        /// <summary>
        /// Returns "" rather than null when there is no FileInfo. Equals and GetHashCode rely on
        /// that.
        /// </summary>
        public string FullPath
        {
            get { return wrapperCache == null? "" : wrapperCache.FullName; }
        }

        /// <summary>
        /// Refreshes before reading, so the answer reflects the disk now rather than when the
        /// FileInfo was first queried. With no FileInfo, reading Exists throws, and the catch turns
        /// that into false.
        /// </summary>
        public bool Exists
        {
            get
            {
                try
                {
                    Refresh();
                    return wrapperCache.Exists;
                }
                catch
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// May be null, for the same blank or invalid path cases as Name.
        /// </summary>
        public FileInfo GetFileInfo
        {
            get { return wrapperCache; }
        }

        #endregion

        public Guid GetGuid()
        {
            return m_guid;
        }

        /// <summary>
        /// The null-conditional call makes this a no-op for a project with no path.
        /// </summary>
        public void Refresh()
        {
            // necessary, doesn't happen automagically, won't happen
            wrapperCache?.Refresh();
        }

        /// <summary>
        /// Runs after the formatter has restored the serialized fields. wrapperCache is marked
        /// NonSerialized, so it is null at this point and must be rebuilt here for Name, FullPath
        /// and Exists to work.
        /// </summary>
        [OnDeserialized()]
        private void OnDeserialized(StreamingContext context)
        {
            try
            {
                // Files below minor version 1 have no stored model, so it comes from the hardware
                // details, or Model.Unknown when those are missing.
                if (m_minorVersion < 1)
                {
                    SystemModel = m_hardware == null || m_hardware.Model == Model.Unknown
                        ? Model.Unknown
                        : m_hardware.Model;
                }

                // Files written before these fields existed load them as null, so both lists are
                // replaced with empty ones.
                if (m_proxyClients == null)
                {
                    m_proxyClients = new List<ProxyClientDetails>();
                }

                if (m_clients == null)
                {
                    m_clients = new List<ClientInfo>();
                }

                if (string.IsNullOrWhiteSpace(m_curfilePath))
                {
                    wrapperCache = null;
                }
                else
                {
                    wrapperCache = new FileInfo(m_curfilePath);
                }

            }
            catch (Exception)
            {
                // A path the FileInfo constructor rejects leaves the project loaded but with Name
                // and FullPath as "".
                wrapperCache = null;
            }
        }

        /// <summary>
        /// The exact runtime types must match, so a subclass instance never equals a base instance.
        /// Paths are compared as case-sensitive strings. For example, the same path with different
        /// Guids gives false, and two projects with no path, both using Guid.Empty and "", give
        /// true.
        /// </summary>
        public bool Equals(ProjectInfo p)
        {
            if (p == null)
            {
                return false;
            }
            if (p.GetType() != GetType())
            {
                return false;
            }

            return FullPath == p.FullPath ? GetGuid().Equals(p.GetGuid()) : false;
        }

        /// <summary>
        /// A same-reference check comes first. A null argument or one of a different type makes the
        /// cast yield null, which the typed overload rejects.
        /// </summary>
        public override bool Equals(object obj)
        {
            // If they are the same references, then they're equal
            if ((Object) this == obj)
            {
                return true;
            }

            // Cast to the sub-class
            return Equals(obj as ProjectInfo);
        }

        /// <summary>
        /// Built from the same two values Equals compares, so equal objects always hash alike.
        /// FullPath is never null here.
        /// </summary>
        public override int GetHashCode()
        {
            return GetGuid().GetHashCode() ^ FullPath.GetHashCode();
        }

        public override string ToString()
        {
            var sb = new StringBuilder();

            // Uses the stored path string, not the FileInfo, so a path that FileInfo rejected
            // still appears.
            sb.AppendLine("Path=" + m_curfilePath);
            sb.AppendFormat("Version={0}.{1} GUID={2}\n", m_majorVersion, m_minorVersion, m_guid);
            
            return sb.ToString();
        }

        public string ToLogString()
        {
            var sb = new StringBuilder();

            sb.AppendLine("Path=" + m_curfilePath);
            sb.AppendFormat("Data version={0}.{1} GUID={2} Template={3}\n", m_majorVersion, m_minorVersion, m_guid, m_isSystemTemplate);
            sb.AppendFormat("System model={0} {1}", m_systemModel, m_controlSoftwareVersion);
            return sb.ToString();
        }

        public string ToDiagString()
        {
            var sb = new StringBuilder();
            sb.AppendLine("Saved Path=" + m_curfilePath);
            sb.AppendFormat("Version={0}.{1} GUID={2} Template={3}\n", m_majorVersion, m_minorVersion, m_guid, m_isSystemTemplate);
            sb.AppendLine("Saving system's software version strings:");
            sb.AppendFormat("{0}", m_allSoftwareVersions);
            sb.AppendLine();

            sb.AppendLine("Saving system's hardware details:");
            sb.AppendFormat("{0}", m_systemModel);
            sb.AppendLine();

            // Major version 1 lists the ClientInfo entries and tolerates a null list. Other
            // versions list the proxy clients without a null check, relying on the constructors
            // and OnDeserialized to have set the list.
            if (m_majorVersion == 1)
            {
                sb.AppendLine("V1 Clients:");
                if (m_clients != null)
                {
                    foreach (ClientInfo c in m_clients)
                    {
                        sb.AppendLine("CLIENT: " + c);
                    }
                }
            }
            else
            {
                sb.AppendLine("Clients:");
                foreach (ProxyClientDetails c in m_proxyClients)
                {
                    sb.AppendLine("CLIENT: " + c);
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Called first by the path constructor, so each optional field starts empty or Unknown
        /// rather than null. m_hardware is the one field left null.
        /// </summary>
        private void SetDefaults()
        {
            m_clients = new List<ClientInfo>();
            m_proxyClients = new List<ProxyClientDetails>();
            m_hardware = null;
            m_systemModel = Model.Unknown;
            m_allSoftwareVersions = "";
            m_controlSoftwareVersion = "";
            m_dspSoftwareVersion = "";
            m_firmwareVersion = "";
        }
    } // class ProjectInfo
} // namespace PRIRORA.ProjectLib
