/*
 * Copies one drive's details from a System.IO.DriveInfo into plain fields that protobuf-net and
 * the data contract serializer can both carry. A parameterless constructor is kept for
 * deserialization. Each field has a pass-through property, so the wire format is set by the field
 * tags, not by the property names.
 */
using System.Globalization;
using System.IO;
using System.Runtime.Serialization;
using ProtoBuf;

namespace PRIRORA.NetworkTypes {
    /// <summary>
    /// A data structure to hold information about a drive.
    /// </summary>
    [ProtoContract]
    [DataContract]
    public class DriveItem {
        /// <summary>
        /// Both serializers read and write these private fields directly, so tag numbers 1 to 8
        /// must stay fixed once data has been exchanged.
        /// </summary>
        [ProtoMember (1)] [DataMember] DriveType m_type;
        [ProtoMember (2)] [DataMember] bool m_isReady;
        [ProtoMember (3)] [DataMember] string m_systemName;
        [ProtoMember (4)] [DataMember] string m_volumeName;
        [ProtoMember (5)] [DataMember] string m_userName;
        [ProtoMember (6)] [DataMember] long m_availableFreeSpace;
        [ProtoMember (7)] [DataMember] long m_totalFreeSpace;
        [ProtoMember (8)] [DataMember] bool m_isSelected;

        public DriveType Type
        {
            get { return m_type; }
            set { m_type = value; }
        }

        public bool IsReady
        {
            get { return m_isReady; }
            set { m_isReady = value; }
        }

        public string SystemName
        {
            get { return m_systemName; }
            set { m_systemName = value; }
        }

        public string VolumeName
        {
            get { return m_volumeName; }
            set { m_volumeName = value; }
        }

        public string UserName
        {
            get { return m_userName; }
            set { m_userName = value; }
        }

        public long AvailableFreeSpace
        {
            get { return m_availableFreeSpace; }
            set { m_availableFreeSpace = value; }
        }
        public long TotalFreeSpace
        {
            get { return m_totalFreeSpace; }
            set { m_totalFreeSpace = value; }
        }
        public bool IsSelected
        {
            get { return m_isSelected; }
            set { m_isSelected = value; }
        }

        /// <summary>
        /// Used when deserializing; the serializers then fill the fields from the data.
        /// </summary>
        public DriveItem ()
        {
        }

        public DriveItem (DriveInfo d)
        {
            m_type = d.DriveType;
            m_isReady = d.IsReady;
            m_systemName = d.Name;
            // DriveInfo throws IOException for the volume label and free space when the drive is
            // not ready, so these are read only for a ready drive. Otherwise they keep their
            // defaults, null and 0.
            if (m_isReady)
            {
                m_volumeName = d.VolumeLabel;
                m_availableFreeSpace = d.AvailableFreeSpace;
                m_totalFreeSpace = d.TotalFreeSpace;
            }
            // UserName is the first character of the drive name, e.g. "C:\" gives "C". It is
            // converted with the invariant culture so the letter does not depend on the locale.
            m_userName = m_systemName [0].ToString (CultureInfo.InvariantCulture);
            
        }

        public override string ToString ()
        {
            return string.Format("type:{0} name: {1} username: {2} selected: {3}", m_type, m_systemName, m_userName, m_isSelected);
        }

    }
}
