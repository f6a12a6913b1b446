using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Runtime.Serialization;
// ReSharper disable InconsistentNaming
using Options;

namespace PRIRORA.NetworkTypes
{
    /// <summary>
    /// Simple class that just holds a single clients details.
    /// </summary>
    [Serializable]
    [DataContract]
    public class ClientInfo
    {
        #region Member Variables
        /// <summary>
        /// DataContract serializes these private fields by name, so renaming one changes what is
        /// sent.
        /// </summary>
        [DataMember]
        private string m_clientName;
        [DataMember]
        private string m_clientMacAddr;
        [DataMember]
        private int m_model;
        /// <summary>
        /// NonSerialized keeps the process id out of binary serialization, but DataMember still
        /// sends it over DataContract.
        /// </summary>
        [DataMember, NonSerialized]
        private int m_processId;
        [DataMember]
        private ProjectClientType m_type;
        [DataMember]
        private string m_statusString;
        [DataMember]
        private List<string> m_projectItems;
        /// <summary>
        /// Has no DataMember, so DataContract serialization never carries this list. OptionalField
        /// only lets binary deserialization accept streams without it, leaving it null.
        /// </summary>
        [OptionalField]
        private List<string> m_mementoTypes;

        #endregion

        #region Constructors
        /// <summary>
        /// Setup the class with the supplied values.
        /// </summary>
        /// <param name="macAddr"></param>
        /// <param name="name"></param>
        /// <param name="type"></param>
        public ClientInfo(String macAddr, string name, ProjectClientType type)
        {
            // ProjectItems is left null here, while MementoTypes starts as an empty list and the
            // status reads "Unset".
            m_clientMacAddr = macAddr;
            ClientName = name;
            m_type = type;
            StatusString = "Unset";
            MementoTypes = new List<string>();
        }

        /// <summary>
        /// Copy constructor. Both lists are copied into new lists so edits on one instance do not
        /// show in the other. A null source throws NullReferenceException.
        /// </summary>
        public ClientInfo(ClientInfo i)
        {
            m_clientName = i.m_clientName;
            m_clientMacAddr = i.m_clientMacAddr;
            m_model = i.m_model;
            m_processId = i.m_processId;
            m_type = i.m_type;
            m_statusString = i.m_statusString;
            m_projectItems = i.m_projectItems != null ? new List<string>(i.m_projectItems) : null;
            m_mementoTypes = i.m_mementoTypes != null ? new List<string>(i.m_mementoTypes) : null;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Client connections friendly network name.
        /// </summary>
        public string ClientName
        {
            get { return m_clientName; }
            set { m_clientName = value; }
        }

        /// <summary>
        /// String that represents the Client key
        /// </summary>
        public string ClientKeyStr
        {
            // Joins the MAC string and model with no separator, e.g. "AA" and 12 give "AA12".
            // Concatenation turns a null MAC into an empty part, so the key is never null.
            get => m_clientMacAddr + m_model;
        }
        /// <summary>
        /// MAC hardware address string.
        /// </summary>
        public string ClientMacAddr
        {
            get { return m_clientMacAddr; }
            set { m_clientMacAddr = value; }
        }

        /// <summary>
        /// Model of module the networking client is running on
        /// </summary>
        public int Model
        {
            get { return m_model; }
            set { m_model = value; }
        }

        /// <summary>
        /// System process id.
        /// </summary>
        public int ProcessID
        {
            get { return m_processId; }
            set { m_processId = value; }
        }
        /// <summary>
        /// Type of connected client.
        /// </summary>
        public ProjectClientType ClientType
        {
            // No setter, so the client type is fixed by the constructor or by deserialization.
            get { return m_type; }
        }

        /// <summary>
        /// System process status string.
        /// </summary>
        public string StatusString
        {
            get { return m_statusString; }
            set { m_statusString = value; }
        }

        /// <summary>
        /// Returns the list of projects the type might have available.
        /// </summary>
        public List<string> ProjectItems
        {
            get { return m_projectItems; }
            set { m_projectItems = value; }
        }

        /// <summary>
        /// The Memento Types of the Project Items.
        /// </summary>
        public List<string> MementoTypes
        {
            get {return m_mementoTypes;}
            set {m_mementoTypes = value;}
        }
        #endregion

        #region Overrides
        /// <summary>
        /// Describes the client details as a single line.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            StringBuilder formatString = new StringBuilder();
            // Each nullable value prints as "null". The item count uses invariant culture so the
            // output does not change with locale.
            formatString.Append(string.Format("Type={0}, Name='{1}', Id={2}, Errstr={3} ProcId={4}, ItemsCount={5}", 
                ClientType, ClientName ?? "null", ClientKeyStr ?? "null", 
                StatusString ?? "null", ProcessID, 
                ProjectItems != null ? ProjectItems.Count.ToString(System.Globalization.CultureInfo.InvariantCulture) : "null"));
            return formatString.ToString();
        }
        #endregion
    }
}
