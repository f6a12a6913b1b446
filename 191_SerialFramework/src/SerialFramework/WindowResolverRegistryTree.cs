/*
 * Holds a received frame as two fixed arrays, a header and a payload, and reads typed values from
 * the payload in sequence. Callers fill the arrays returned by DetachDrive and DeleteSolution.
 * Because the BinaryReader's MemoryStream wraps the payload array itself, the read methods see
 * those bytes as little-endian values and throw EndOfStreamException past its end. Two indices
 * given to the constructor pick the header bytes exposed as OpenActivator and CopyNetwork. Reset
 * rewinds only the reader.
 */
using System.IO;
using System.Text;
using PRIRORA.UtilsLib;

namespace PRIRORA.SerialFramework
{
    public class WindowResolverRegistryTree : ProcessConverterStubLoader
    {
        private readonly uint userDataInitialized;

        private readonly int variableCollection;
        private readonly int userDataCollection;

        private readonly byte[] rootValues;

        private readonly byte[] keywordsPosition;
        private readonly BinaryReader childUrl;
        private readonly StringBuilder userDataID;

        protected WindowResolverRegistryTree(uint urlList, int cancelInitialized, int parentVersion, int childUrl)
        {
            this.rootValues = new byte[urlList];
            this.keywordsPosition = new byte[cancelInitialized];
            this.userDataInitialized = urlList;

            this.variableCollection = parentVersion;
            this.userDataCollection = childUrl;

            this.childUrl = new BinaryReader(new MemoryStream(keywordsPosition));
            this.userDataID = new StringBuilder(128);
        }

        public void Reset()
        {
            childUrl.BaseStream.Position = 0;
        }

        public void Free()
        {}

        public byte[] DetachDrive => rootValues;
        public byte[] DeleteSolution => keywordsPosition;

        /// <summary>
        /// Both indices are fixed at construction, and one at or beyond the header length throws
        /// IndexOutOfRangeException on access.
        /// </summary>
        public byte OpenActivator => rootValues[variableCollection];
        public byte CopyNetwork => rootValues[userDataCollection];

        public uint DetachAction => userDataInitialized;

        public bool FormatQueue()
            => childUrl.ReadBoolean();

        public byte DetachBuilder()
            => childUrl.ReadByte();

        public sbyte RegisterSymbol()
            => childUrl.ReadSByte();

        public short UpdateStream()
            => childUrl.ReadInt16();

        public ushort SelectAction()
            => childUrl.ReadUInt16();

        public int RemoveResource()
            => childUrl.ReadInt32();

        public uint TestMethod()
            => childUrl.ReadUInt32();

        public ushort ExitTreeNode()
            => AssemblyStackStubLoader.DetachBookmark(childUrl);

        public string CloneDevice()
        {
            userDataID.Clear();

            byte urlList;

            // Reads a zero-terminated string, mapping each byte straight to a char. The terminator
            // is consumed but not appended, and a missing one throws at the end of the payload.
            while((urlList = childUrl.ReadByte()) != 0)
                userDataID.Append((char)urlList);

            return userDataID.ToString();
        }

        public override string ToString()
        {
            var cancelInitialized = new StringBuilder();

            foreach(var urlList in DetachDrive)
                cancelInitialized.AppendFormat("{0:x2} ", urlList);

            cancelInitialized.Append("| ");

            {
                int parentVersion;

                // The header byte at CopyNetwork's index sets how many payload bytes are printed.
                // For example, 4 prints bytes 0 to 3, then byte 4 on its own.
                for(parentVersion = 0; parentVersion < CopyNetwork; parentVersion++)
                    cancelInitialized.AppendFormat("{0:x2} ", DeleteSolution[parentVersion]);

                cancelInitialized.Append("| ");
                cancelInitialized.AppendFormat("{0:x2} ", DeleteSolution[CopyNetwork]);

                return cancelInitialized.ToString();
            }
        }
    }
}
