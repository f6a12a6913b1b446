/*
 * Builds an outgoing frame in a fixed-size byte array through a BinaryWriter, then finishes it
 * with a length byte and a checksum. Callers write a three-byte header and the payload with the
 * typed write methods. They then call SearchComponent to patch the length into byte 2 and append
 * the checksum, and read the frame through AllocateCommand and DisconnectImage. Reset rewinds the
 * writer for a new frame without clearing the old bytes.
 */
using System.IO;
using System.Text;

using PRIRORA.UtilsLib;

namespace PRIRORA.SerialFramework
{
    public class MenuTreeRegistryTree : ProcessConverterStubLoader
    {
        private const int rootWindow = 2;
        private const int filterInitialized = 3;
        /// <summary>
        /// The MemoryStream wraps this array directly, so it cannot grow, and writing past its
        /// length throws.
        /// </summary>
        private readonly byte[] parentVersion;
        private readonly BinaryWriter uriToken;
        /// <summary>
        /// When true, byte 0 is left out of the checksum.
        /// </summary>
        private readonly bool handlerCollection;

        protected MenuTreeRegistryTree(int urlList, bool cancelInitialized)
        {
            this.parentVersion = new byte[urlList];
            this.uriToken = new BinaryWriter(new MemoryStream(this.parentVersion));
            this.handlerCollection = cancelInitialized;
        }

        public byte[] AllocateCommand => parentVersion;
        public int DisconnectImage => (int)uriToken.BaseStream.Position;

        public void Reset()
        {
            uriToken.Seek(0, SeekOrigin.Begin);
        }

        public void Free()
        {}

        public void SelectActivity(bool urlList)
        {
            uriToken.Write(urlList);
        }

        public void OrderLine(byte urlList)
        {
            uriToken.Write(urlList);
        }

        public void InsertMenuItem(short urlList)
        {
            uriToken.Write(urlList);
        }

        public void DetachBitmap(ushort urlList)
        {
            uriToken.Write(urlList);
        }

        public void RebuildConfig(int urlList)
        {
            uriToken.Write(urlList);
        }

        public void DisconnectSymbol(uint urlList)
        {
            uriToken.Write(urlList);
        }

        public void InsertConfig(byte[] urlList)
        {
            uriToken.Write(urlList);
        }

        /// <summary>
        /// The count is a byte, so at most 255 bytes are copied from the offset.
        /// </summary>
        public void InsertConfig(byte[] urlList, int cancelInitialized, byte parentVersion)
        {
            uriToken.Write(urlList, cancelInitialized, parentVersion);
        }

        public void SearchComponent()
        {
            var position = (int)uriToken.BaseStream.Position;

            // The header is three bytes, so a position of 7 gives a payload length of 4. Only the
            // low 8 bits of the length are stored.
            var payloadLength = position - 3;

            uriToken.BaseStream.Position = 2;
            uriToken.Write((byte)payloadLength);

            uriToken.BaseStream.Position = position;

            byte checksum = 0;

            var end = DisconnectImage;
            var first = 0;

            if(handlerCollection)
                first = 1;

            // An additive checksum over bytes first to end-1, wrapping modulo 256. It is written
            // at index end, so the frame grows by one byte.
            for(var i = first; i < end; i++)
                checksum += this.parentVersion[i];

            uriToken.Write(checksum);
        }

        public override string ToString()
        {
            var stringBuilder = new StringBuilder();

            for(var i = 0; i < 3; i++)
                stringBuilder.AppendFormat("{0:x2} ", AllocateCommand[i]);

            stringBuilder.Append("| ");

            // Stops one short of the end so the last written byte, the checksum, is printed on its
            // own.
            for(var i = 3; i < DisconnectImage - 1; i++)
                stringBuilder.AppendFormat("{0:x2} ", AllocateCommand[i]);

            stringBuilder.Append("| ");
            stringBuilder.AppendFormat("{0:x2} ", AllocateCommand[DisconnectImage - 1]);

            return stringBuilder.ToString();
        }
    }
}
