/*
 * Serialisable state and message types: data slot assignments, project command and navigator
 * arguments, UI status updates, client descriptions and wrapped project mementos. Types marked
 * ProtoContract give their members fixed protocol buffer numbers and also carry DataContract,
 * while DataSlotAssignment, ProjectUIStatusEventArgs and ClientInfo rely only on data-contract or
 * binary serialisation attributes. ProjectItemMemento wraps an abstract ProjectMemento payload,
 * such as MonitorModeMemento, together with its name, file, version numbers and a random
 * MementoId. That id is drawn again whenever the payload is replaced.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Text;
using System.Linq;

using ProtoBuf;

using PRIRORA.UtilsLib;

namespace PRIRORA.NetworkTypes
{
    /// <summary>
    /// A slot counts as assigned only when AssignedClientIpAddress is not blank; the machine name
    /// and GUID play no part in AssignedToClient.
    /// </summary>
    [DataContract]
    public class DataSlotAssignment
    {
        // Max length of the name displayed at playback for a data slot.
        public const int MaxUiNameLen = 16;

        /// <summary>
        /// TagName joins the prefix, the enum name of appType and the index with no separators, so
        /// prefix "Slot" with index 3 gives "Slot" + type name + "3". The client fields keep their
        /// defaults, so AssignedToClient starts false.
        /// </summary>
        public DataSlotAssignment(string tagPrefix, ComponentType appType, int slotIndex)
        {
            AppType = appType;
            TagName = tagPrefix + appType + slotIndex;
            SlotIndex = slotIndex;
        }
        /// <summary>
        /// Copies every field, including the assignment, so the copy reports the same assigned
        /// state. The strings and the Guid are immutable values, so later property changes on one
        /// object do not affect the other.
        /// </summary>
        public DataSlotAssignment(DataSlotAssignment other)
        {
            AppType = other.AppType;
            TagName = other.TagName;
            SlotIndex = other.SlotIndex;
            AssignedClientGuid = other.AssignedClientGuid;
            AssignedClientMachineName = other.AssignedClientMachineName;
            AssignedClientIpAddress = other.AssignedClientIpAddress;
            SavedClientMachineName = other.SavedClientMachineName;
        }

        /// <summary>
        /// These three have private setters, so after construction only deserialisation sets them.
        /// </summary>
        [DataMember]
        public ComponentType AppType { get; private set; }

        [DataMember]
        public string TagName { get; private set; }

        [DataMember]
        public int SlotIndex { get; private set; }

        /// <summary>
        /// App Instance Guid of the assigned instance.
        /// </summary>
        [DataMember]
        public Guid AssignedClientGuid { get; set; }

        /// <summary>
        /// Machine name (or IP address if otherwise unknown) assigned to this slot, or null if not assigned
        /// </summary>
        [DataMember]
        public string AssignedClientMachineName { get; set; }

        /// <summary>
        /// IP Address assigned to this slot, or null if not assigned
        /// </summary>
        [DataMember]
        public string AssignedClientIpAddress { get; set; }

        /// <summary>
        /// Machine name of last assigned client - used for UI display only.
        /// </summary>
        [DataMember]
        public string SavedClientMachineName { get; set; }

        /// <summary>
        /// Trimmed string based on <see cref="SavedClientMachineName"/> suitable for display in the UI.
        /// </summary>
        public string UiName
        {
            // Returns "Empty" when no machine name has been saved; otherwise keeps at most the
            // first MaxUiNameLen (16) characters. A 20-character name is cut to 16, and a
            // 5-character name is returned whole.
            get
            {
                if (string.IsNullOrEmpty(SavedClientMachineName))
                {
                    return "Empty";
                }

                int len = SavedClientMachineName.Length;
                return SavedClientMachineName.Substring(0, len > MaxUiNameLen ? MaxUiNameLen : len);
            }
        }

        public bool AssignedToClient
        {
            get
            {
                // A slot whose IP is null, empty or whitespace counts as unassigned, even if it
                // still has a machine name or GUID.
                return !String.IsNullOrWhiteSpace(AssignedClientIpAddress);
            }
        }

        /// <summary>
        /// An unassigned slot prints 'none:none' for the client.
        /// </summary>
        public override string ToString()
        {
            // The GUID and the saved name are printed only when the slot is assigned.
            return string.Format("{0}: AssignedClient='{1}:{2}' SavedClient='{3}' {4}", TagName, AssignedToClient ? AssignedClientMachineName : "none", AssignedToClient ? AssignedClientIpAddress : "none", !AssignedToClient ? "none" : SavedClientMachineName, AssignedToClient ? "AssignedClientGUID=" + AssignedClientGuid.ToString() : "");
        }
    }

    /// <summary>
    /// Proto member numbers 1 to 4 identify these fields on the wire, so they must stay unique and
    /// unchanged for already encoded data to read back.
    /// </summary>
    [ProtoContract]
    [DataContract]
    public class ProjectCmdAssignerArgs : ValueEventArgs
    {
        /// <summary>
        /// Stamps OriginInfoStr at construction with ProcessUtil.ExecutableInfoString and the local
        /// DateTime.Now, formatted by the current culture; the parameterless constructor leaves it
        /// null.
        /// </summary>
        public ProjectCmdAssignerArgs(ProjectCommand cmd, string pathArg)
        {
            ProjCmd = cmd;
            PathArgument = pathArg;
            OriginInfoStr = string.Format("{0} ({1})", ProcessUtil.ExecutableInfoString, DateTime.Now);
        }

        /// <summary>
        /// Chains to the two-argument constructor first, so the origin stamp is set before
        /// StringArgument.
        /// </summary>
        public ProjectCmdAssignerArgs(ProjectCommand cmd, string pathArg, string stringArg)
            : this(cmd, pathArg)
        {
            StringArgument = stringArg;
        }

        public ProjectCmdAssignerArgs()
        {
            // Must have a default empty constructor
        }

        [DataMember]
        [ProtoMember(1)]
        public ProjectCommand ProjCmd { get; set; }

        [DataMember]
        [ProtoMember(2)]
        public string PathArgument { get; set; }

        [DataMember]
        [ProtoMember(3)]
        public string StringArgument { get; set; }

        /// <summary>
        /// Human readable string indicating which executible originally sent this message (only intended for diagnostics)
        /// </summary>
        [DataMember]
        [ProtoMember(4)]
        public string OriginInfoStr { get; set; }


        /// <summary>
        /// StringArgument is not part of the text.
        /// </summary>
        public override string ToString()
        {
            return base.ToString() + string.Format(" Cmd:{0} Path:\"{1}\" Origin:\"{2}\"", ProjCmd, PathArgument, OriginInfoStr);
        }
    }

    [DataContract]
    [ProtoContract]
    public class ProjectNavigatorAssignerArgs : FileNavigatorAssignerArgs
    {
        public ProjectNavigatorAssignerArgs()
        {
            // Must have a default empty constructor
        }

        [DataMember]
        [ProtoMember(1)]
        public DirItem CurrentProject { get; set; }

        [ProtoMember(2)]
        [DataMember]
        public bool CurrentProjectValid { get; set; }

        [ProtoMember(3)]
        [DataMember]
        public bool CurrentProjectIsTemplate { get; set; }

        /// <summary>
        /// Because of the null-conditional call, a null CurrentProject prints as empty quotes
        /// instead of throwing; CurrentProjectIsTemplate is not printed.
        /// </summary>
        public override string ToString()
        {
            return base.ToString() + " CurProject='" + CurrentProject?.ToString() + "' CurProjectValid=" + CurrentProjectValid.ToString();
        }
    }

    [DataContract]
    public class ProjectUIStatusEventArgs : ValueEventArgs
    {
        /// <summary>
        /// InfoString starts empty rather than null, while ProgressPercent starts at 0 and
        /// UserPopupNeeded at false.
        /// </summary>
        public ProjectUIStatusEventArgs()
        {
            InfoString = "";
        }

        [DataMember]
        public int ProgressPercent { get; set; }

        [DataMember]
        public string InfoString { get; set; }

        [DataMember]
        public bool UserPopupNeeded { get; set; }

        public override string ToString()
        {
            return string.Format("InfoStr={0} Prog={1} Popup={2}", InfoString, ProgressPercent, UserPopupNeeded);
        }
    }

    /// <summary>
    /// State lives in private fields marked for both binary serialisation (Serializable) and
    /// data-contract serialisation; most properties just pass through to them.
    /// </summary>
    [Serializable]
    [DataContract]
    public class ClientInfo
    {
        [DataMember]
        private string m_clientName;

        [DataMember]
        private string m_clientMacAddr;

        [DataMember]
        private int m_model;

        /// <summary>
        /// NonSerialized removes this field from binary serialisation, while DataMember keeps it in
        /// data-contract serialisation, so the process id survives only data-contract round trips.
        /// </summary>
        [NonSerialized]
        [DataMember]
        private int m_processId;

        [DataMember]
        private ProjectClientType m_type;

        [DataMember]
        private string m_statusString;

        [DataMember]
        private List<string> m_projectItems;

        /// <summary>
        /// The <see cref="ProjectMementoInfo.MementoType"/> values of all the mementos known to this client.
        /// </summary>
        [OptionalField]
        private List<string> m_mementoTypes;


        /// <summary>
        /// This is used with UDP echo messages to create a reply.
        /// </summary>
        public ClientInfo(string macAddr, string name, ProjectClientType type)
        {
            // Model and ProcessID stay 0 and ProjectItems stays null, while MementoTypes starts as
            // an empty list.
            m_clientMacAddr = macAddr;
            ClientName = name;
            m_type = type;
            StatusString = "Unset";
            MementoTypes = new List<string>();
        }

        /// <summary>
        /// Puts both lists into new List instances, so adding or removing items on the copy does
        /// not touch the original; null lists stay null. The string items are shared, since strings
        /// are immutable.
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

        public string ClientName
        {
            get
            {
                return m_clientName;
            }
            set
            {
                m_clientName = value;
            }
        }

        /// <summary>
        /// Appends the model number to the MAC address with no separator, so MAC "AA" and model 2
        /// give "AA2". Concatenation turns a null MAC into "", so the result is never null.
        /// </summary>
        public string ClientKeyStr
        {
            get
            {
                return m_clientMacAddr + m_model;
            }
        }

        public string ClientMacAddr
        {
            get
            {
                return m_clientMacAddr;
            }
            set
            {
                m_clientMacAddr = value;
            }
        }

        public int Model
        {
            get
            {
                return m_model;
            }
            set
            {
                m_model = value;
            }
        }

        public int ProcessID
        {
            get
            {
                return m_processId;
            }
            set
            {
                m_processId = value;
            }
        }

        /// <summary>
        /// Has no setter; only the constructors set m_type.
        /// </summary>
        public ProjectClientType ClientType
        {
            get
            {
                return m_type;
            }
        }

        public string StatusString
        {
            get
            {
                return m_statusString;
            }
            set
            {
                m_statusString = value;
            }
        }

        public List<string> ProjectItems
        {
            get
            {
                return m_projectItems;
            }
            set
            {
                m_projectItems = value;
            }
        }

        public List<string> MementoTypes
        {
            get
            {
                return m_mementoTypes;
            }
            set
            {
                m_mementoTypes = value;
            }
        }


        /// <summary>
        /// Shows ClientKeyStr as Id and only the count of ProjectItems, formatted with the
        /// invariant culture, not the items themselves.
        /// </summary>
        public override string ToString()
        {
            StringBuilder b = new StringBuilder();

            b.Append(string.Format(
                "Type={0}, Name='{1}', Id={2}, Errstr={3} ProcId={4}, ItemsCount={5}",
                ClientType, ClientName ?? "null", ClientKeyStr ?? "null", StatusString ?? "null",
                ProcessID, ProjectItems != null ? ProjectItems.Count.ToString(System.Globalization.CultureInfo.InvariantCulture) : "null"));

            return b.ToString();
        }
    }


    /// <summary>
    /// Contains information about the current monitor status, in an efficient serialisable form
    /// </summary>
    /// <remarks>This class must remain backward compatible as it is used as a "Memento Type" in history files.</remarks>
    [ProtoContract]
    [DataContract]
    public class MonitorModeMemento : ProjectMemento
    {
        public MonitorModeMemento()
        {
            // Must have all properties set for protocol buffer serialisation
        }

        /// <summary>
        /// Monitoring (o) is enabled in 'Normal Mode' for any Data Slot on the server.
        /// </summary>
        [DataMember]
        [ProtoMember(1)]
        public bool MonitorMode { get; set; }
    }

    /// <summary>
    /// After construction, only SetProjectMemento and SetUnsavedStatus change the private fields.
    /// </summary>
    [ProtoContract]
    [DataContract]
    [KnownType(typeof(ProjectItemMemento))]
    public class ProjectItemMemento
    {
        /// <summary>
        /// One Random shared by all instances, so successive ids come from a single sequence.
        /// Next() returns a non-negative value below int.MaxValue.
        /// </summary>
        private static readonly Random s_rand = new Random();

        [DataMember]
        [ProtoMember(1)]
        private string m_name;

        [ProtoMember(2)]
        [DataMember]
        private string m_fileName;

        [DataMember]
        [ProtoMember(3)]
        private bool m_unsavedData;

        [DataMember]
        [ProtoMember(4)]
        private ProjectMemento m_memento;

        [ProtoMember(5)]
        [DataMember]
        private int m_mementoVersion;

        [DataMember]
        [ProtoMember(6)]
        private int m_mementoMajorVersion;

        /// <summary>
        /// Parameterless, so the serialisers can create an instance before filling its members; the
        /// fields stay at their defaults until then.
        /// </summary>
        private ProjectItemMemento()
        {
        }

        /// <summary>
        /// Passes the payload through SetProjectMemento, so the constructor and later replacements
        /// set MementoId the same way; the major version comes before the minor, as in
        /// SetProjectMemento.
        /// </summary>
        public ProjectItemMemento(ProjectMemento memento, string name, string filename, int majorVersion, int minorVersion, bool unsaved)
        {
            m_name = name;
            m_fileName = filename;
            m_unsavedData = unsaved;
            SetProjectMemento(memento, majorVersion, minorVersion);
        }

        public string Name
        {
            get
            {
                return m_name;
            }
        }

        public string Filename
        {
            get
            {
                return m_fileName;
            }
        }

        public bool UnsavedData
        {
            get
            {
                return m_unsavedData;
            }
        }

        public ProjectMemento Memento
        {
            get
            {
                return m_memento;
            }
        }

        /// <summary>
        /// Backed by m_mementoVersion, proto member 5; the major number is member 6.
        /// </summary>
        public int MementoMinorVersion
        {
            get
            {
                return m_mementoVersion;
            }
        }

        public int MementoMajorVersion
        {
            get
            {
                return m_mementoMajorVersion;
            }
        }

        [DataMember]
        [ProtoMember(7)]
        public int MementoId { get; private set; }

        /// <summary>
        /// Draws a fresh random MementoId for every non-null payload, even when the same object is
        /// set again, and uses 0 when the payload is cleared with null. Setting memento A twice
        /// therefore almost always gives two different ids.
        /// </summary>
        public void SetProjectMemento(ProjectMemento newMemento, int mementoMajorVersion, int mementoMinorVersion)
        {
            MementoId = (newMemento != null) ? s_rand.Next() : 0;
            m_memento = newMemento;
            m_mementoMajorVersion = mementoMajorVersion;
            m_mementoVersion = mementoMinorVersion;
        }

        /// <summary>
        /// Changes only the unsaved flag; the payload and MementoId stay as they are.
        /// </summary>
        public void SetUnsavedStatus(bool newStatus)
        {
            m_unsavedData = newStatus;
        }

        /// <summary>
        /// Prints the payload's full runtime type name, such as
        /// PRIRORA.NetworkTypes.MonitorModeMemento, or "null".
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0}: Unsaved={1}  DataVersion={2}.{3} Filename={4} MementoType={5} Id={6}",
                                 Name, UnsavedData, MementoMajorVersion, MementoMinorVersion, Filename, (Memento != null) ? Memento.GetType().ToString() : "null", MementoId);
        }
    }

    /// <summary>
    /// Declares no members, so each derived payload such as MonitorModeMemento supplies its own
    /// serialised fields; the protected constructor allows only derived types to create instances.
    /// </summary>
    [DataContract]
    public abstract class ProjectMemento
    {
        protected ProjectMemento()
        {
        }
    }
}
