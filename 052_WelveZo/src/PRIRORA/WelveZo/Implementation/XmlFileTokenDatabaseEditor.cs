/*
 * Holds the fields that identify one part of a multipart message: its message ID, part total,
 * opcode and length, plus the protocol version in use. The one-argument constructor sets only that
 * current version, leaving the numbers at zero and Version at None.
 */
using System;
using PRIRORA.WelveZo.Implementation.Messaging;

namespace PRIRORA.WelveZo.Implementation
{
    /// <summary>
    /// A key for a multipart message member.
    /// </summary>
    class XmlFileTokenDatabaseEditor
    {
        public readonly Version CurrentVersion;
        public readonly uint Id;
        public readonly uint Total;
        public readonly uint OpCode;
        public readonly uint Length;

        public readonly Version Version = Version.None;

        public XmlFileTokenDatabaseEditor(Version currentVersion)
        {
            this.CurrentVersion = currentVersion;
        }

        public XmlFileTokenDatabaseEditor(
            Version currentVersion, 
            Version multipartMessagingVersion, 
            MultiPartMessagingId id, 
            uint opCode, 
            uint length)
        {
            this.CurrentVersion = currentVersion;
            this.Version = multipartMessagingVersion;
            this.Id = id.Id;
            this.Total = id.Total;
            this.OpCode = opCode;
            this.Length = length;
        }

        public bool IsVersionComprehensible
        {
            get {
                // Depends only on CurrentVersion, not on the multipart Version field.
                return ProtocolVersioning.VersionIsComprehensible(CurrentVersion);
            }
        }
    }
}
