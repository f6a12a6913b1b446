/*
 * Serialisable memento for the focused fader path, holding the current Path and a legacy Snapshot.
 * After deserialisation, old data that set only Snapshot is converted, so readers need only look
 * at Path.
 */
using System.Runtime.Serialization;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;

namespace PRIRORA.GraphicsAssignerLib
{
    /// <summary>
    /// Data contract serialisation matches members by name and contract namespace, so changing this
    /// fixed namespace stops existing saved files from loading.
    /// </summary>
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/PRIRORA.NetworkTypes")]
    public class FocusFaderPathMemento : ProjectMemento
    {
        private RegularityRegularValueEventArgs m_path;
        private RegularValueEventArgs m_snapshot;

        [DataMember]
        public RegularityRegularValueEventArgs Path
        {
            get { return m_path; }
            set { m_path = value; }
        }

        [DataMember]
        public RegularValueEventArgs Snapshot
        {
            get
            {
                return m_snapshot;
            }
            private set
            {
                m_snapshot = value;
            }
        }

        /// <summary>
        /// Clean up RegularValueEventArgs from legacy saved data types.
        /// Data is now saved as RegularityRegularValueEventArgs.
        /// </summary>
        [OnDeserialized]
        void ConvertDeserializedObjectIfRequred(StreamingContext context)
        {
            if (Snapshot != null && Path == null)
            {
                Path = new RegularityRegularValueEventArgs(Snapshot.Regularity, Snapshot.Regular);
            }
        }
    }
}
