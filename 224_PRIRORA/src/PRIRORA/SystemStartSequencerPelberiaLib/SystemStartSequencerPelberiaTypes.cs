/*
 * Data contracts carried between the client and the start sequencer service. The serializer reads
 * each type's [DataMember] members, which have private setters, so values are set only by the
 * constructors or by deserialization. The client sends a PelberiaRemoteIdentification when it
 * subscribes. It reads PelberiaServerIdentification to decide which requests the server supports.
 * A log arrives as one PelberiaRemoteLogFileInfo followed by several PelberiaRemoteLogFileSection
 * chunks, which the second PelberiaRemoteLogFile constructor joins into one file.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

using PRIRORA.NetworkDatabaseLib;

namespace PRIRORA.SystemStartSequencerPelberiaLib
{
    // Used to identify the remote client
    [DataContract]
    internal class PelberiaRemoteIdentification
    {
        /// <summary>
        /// Every identification built by the constructor carries this value, so a server can tell
        /// which client protocol level subscribed.
        /// </summary>
        private const int CurrentRemoteVersion = 2;

        public PelberiaRemoteIdentification(string ipAddr, Guid remoteGuid)
        {
            this.IpAddr = ipAddr;
            this.RemoteGuid = remoteGuid;
            this.RemoteVersion = CurrentRemoteVersion;
        }

        public override string ToString()
        {
            return "[{" + IpAddr + "}{" + RemoteGuid.ToString() + "}{" + RemoteVersion.ToString() + "}]";
        }

        [DataMember]
        public string IpAddr { get; private set; }

        [DataMember]
        public Guid RemoteGuid { get; private set; }

        [DataMember]
        public int RemoteVersion { get; private set; }
    }

    // Holds a complete log file
    [DataContract]
    internal class PelberiaRemoteLogFile
    {
        public PelberiaRemoteLogFile(string fileName, byte[] fileData, long fileLength)
        {
            this.FileName = fileName;
            this.FileData = fileData;
            this.FileLength = fileLength;
        }

        /// <summary>
        /// Joins the bytes of the sections in the order they are enumerated; SectionStart and
        /// SectionLength are not checked. FileLength is copied from info and not recomputed. For
        /// example, with a FileLength of 70000 the client asks for sections at offsets 0, 32767 and
        /// 65534. If a section request returns null, the client stops early, and FileData can then
        /// be shorter than FileLength.
        /// </summary>
        public PelberiaRemoteLogFile(PelberiaRemoteLogFileInfo info, IEnumerable<PelberiaRemoteLogFileSection> sections)
        {
            List<byte> tmp = new List<byte>();
            foreach (var section in sections)
            {
                tmp.AddRange(section.SectionData);                
            }
            this.FileName = info.FileName;
            this.FileData = tmp.ToArray();
            this.FileLength = info.FileLength;
        }

        [DataMember]
        public string FileName { get; private set; }

        [DataMember]
        public byte[] FileData { get; private set; }

        [DataMember]
        public long FileLength { get; private set; }
    }

    // Used to get info about a remotely available log file
    [DataContract]
    internal class PelberiaRemoteLogFileInfo
    {
        public PelberiaRemoteLogFileInfo(string fileName, long fileLength)
        {
            this.FileName = fileName;
            this.FileLength = fileLength;
        }

        [DataMember]
        public string FileName { get; private set; }

        [DataMember]
        public long FileLength { get; private set; }
    }

    // Holds a section of a log file
    [DataContract]
    internal class PelberiaRemoteLogFileSection
    {
        public PelberiaRemoteLogFileSection(string fileName, byte[] sectionData, long sectionStart, long sectionLength)
        {
            this.FileName = fileName;
            this.SectionData = sectionData;
            this.SectionStart = sectionStart;
            this.SectionLength = sectionLength;
        }

        [DataMember]
        public string FileName { get; private set; }

        [DataMember]
        public byte[] SectionData { get; private set; }

        [DataMember]
        public long SectionStart { get; private set; }

        [DataMember]
        public long SectionLength { get; private set; }
    }

    // Holds info about a remote machines host name
    [DataContract]
    internal class PelberiaRemoteMachineInfo
    {
        public PelberiaRemoteMachineInfo(string machineName)
        {
            this.MachineName = machineName;
        }

        [DataMember]
        public string MachineName { get; private set; }
    }

    // Holds info about a remote machines network group
    [DataContract]
    internal class PelberiaRemoteNetworkGroupInfo
    {
        public PelberiaRemoteNetworkGroupInfo(int index,MachineRank rank)
        {
            this.NetworkIndex = index;
            this.MachineRank = rank;
        }

        [DataMember]
        public int NetworkIndex { get; private set; }

        /// <summary>
        /// The rank is sent as the enum member's name string, not as its number; this private field
        /// is the serialized member, and the MachineRank property only converts to and from it.
        /// </summary>
        [DataMember]
        private string m_machineRank;

        public MachineRank MachineRank
        {
            // The parse is case-sensitive. A name that is null or not recognized yields
            // MachineRank.Unknown instead of throwing.
            get { MachineRank rank; return (Enum.TryParse<MachineRank>(this.m_machineRank, false, out rank)) ? rank : MachineRank.Unknown; }
            set { this.m_machineRank = value.ToString(); }
        }
    }

    // Holds server version information
    [DataContract]
    internal class PelberiaServerIdentification
    {
        public PelberiaServerIdentification(int serverVersion)
        {
            this.ServerVersion = serverVersion;
        }

        public override string ToString()
        {
            return "[{Version-" + ServerVersion.ToString() + "}]";
        }

        /// <summary>
        /// The client gates its calls on this number: at least 1 for logs, exit and stack dump
        /// requests, 3 for network group info, and 4 for machine info.
        /// </summary>
        [DataMember]
        public int ServerVersion { get; private set; }
    }
}
