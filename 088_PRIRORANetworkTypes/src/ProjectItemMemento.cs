using System;
using System.Linq;
using System.Runtime.Serialization;
using ProtoBuf;


namespace PRIRORA.NetworkTypes
{
    /// <summary>
    /// The protobuf field numbers 1 to 7 below identify each value on the wire. Changing one breaks
    /// reading data written with the old number.
    /// </summary>
    [DataContract]
    [ProtoContract]
    [KnownType(typeof(ProjectItemMemento))]
    public class ProjectItemMemento
    {
        [DataMember]
        [ProtoMember(1)]
        private string m_name;
        [DataMember]
        [ProtoMember(2)]
        private string m_fileName;
        [DataMember]
        [ProtoMember(3)]
        private bool m_unsavedData;
        [DataMember]
        [ProtoMember(4)]
        private ProjectMemento m_memento;
        [DataMember]
        [ProtoMember(5)]
        private int m_mementoVersion;
        [DataMember]
        [ProtoMember(6)]
        private int m_mementoMajorVersion;

        /// <summary>
        /// Used as a unique identifier for each time a memento is changed.
        /// </summary>
        [DataMember]
        [ProtoMember(7)]
        public int MementoId { get; private set; }

        /// <summary>
        /// A non-null memento gets a fresh random id so receivers can tell that the memento was
        /// replaced. A null memento gets 0. Random.Next never returns a negative value.
        /// </summary>
        public void SetProjectMemento(ProjectMemento newMemento, int mementoMajorVersion, int mementoMinorVersion)
        {
            MementoId = newMemento != null ? s_rand.Next() : 0;
            m_memento = newMemento;
            m_mementoMajorVersion = mementoMajorVersion;
            // The minor version is kept in m_mementoVersion, which MementoMinorVersion reads.
            m_mementoVersion = mementoMinorVersion;
        }

        /// <summary>
        /// For updating from the server side.
        /// </summary>
        /// <param name="newStatus">New status value.</param>
        public void SetUnsavedStatus(bool newStatus)
        {
            // Changes only the unsaved flag; MementoId stays as it was.
            m_unsavedData = newStatus;
        }

        /// <summary>
        /// Name of the individual project item.
        /// </summary>
        public string Name { get { return m_name; } }
        /// <summary>
        /// Unsaved status of the project item
        /// </summary>
        public bool UnsavedData { get { return m_unsavedData; } }
        /// <summary>
        /// Path to the save location as defined by the server.
        /// </summary>
        public string Filename { get { return m_fileName; } }
        /// <summary>
        /// The packaged project data.
        /// </summary>
        public ProjectMemento Memento => m_memento;

        /// <summary>
        /// Version tracking.
        /// </summary>
        public int MementoMinorVersion
        {
            get => m_mementoVersion;
        }

        /// <summary>
        /// Version tracking.
        /// </summary>
        public int MementoMajorVersion
        {
            get => m_mementoMajorVersion;
        }

        // Protobuf requires a default constructor but we DO NOT want it so it is private.
        private ProjectItemMemento()  { }

        /// <summary>
        /// Creates a project item memento.
        /// </summary>
        /// <param name="memento">The memento that has been packaged up ready for wire delivery to the server.</param>
        /// <param name="name">The memnto's name.</param>
        /// <param name="filename">The UNC path/name of the project file.</param>
        /// <param name="majorVersion">Version of the data set.</param>
        /// <param name="minorVersion">Version of dataset.</param>
        /// <param name="unsaved"></param>
        public ProjectItemMemento(ProjectMemento memento, String name, String filename, 
                int majorVersion, int minorVersion, bool unsaved)
        {
            m_name = name;
            m_fileName = filename;
            m_unsavedData = unsaved;
            SetProjectMemento(memento, majorVersion, minorVersion);
        }

        /// <summary>
        /// Gives, e.g., "Mix: Unsaved=True  DataVersion=2.5 Filename=... MementoType=... Id=...".
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0}: Unsaved={1}  DataVersion={2}.{3} Filename={4} MementoType={5} Id={6}",
                Name, UnsavedData, MementoMajorVersion, MementoMinorVersion, Filename,
                Memento != null ? Memento.GetType().ToString() : "null", MementoId);
        }

        /// <summary>
        /// Static, so all instances draw from one generator instead of each creating its own.
        /// </summary>
        private static readonly Random s_rand = new Random();
    }
}
