/*
 * Holds one received frame as a header array and a payload array, which the reading side fills
 * directly through HeaderBuffer and PayloadBuffer. Header fields are read at the positions given
 * to the constructor, with the start code fixed at index 0. The payload is then decoded in order
 * by the Get methods, which share one BinaryReader cursor over the payload array. Reset rewinds
 * that cursor so a pooled instance can be reused for the next frame without new allocations.
 */
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.MemoryPool;
using System;
using System.Globalization;
using System.IO;
using System.Text;

namespace PRIRORA.SerialFramework
{
    public class RxMessage : IMemoryPoolable, IDisposable
    {
        #region Protected ctor
        /// <summary>
        /// headerLen sets the header array size; commandCodeIndex and payloadLengthIndex are header
        /// offsets, e.g. 1 and 2 make Code read headerBuffer[1] and PayloadLength read
        /// headerBuffer[2].
        /// </summary>
        protected RxMessage(uint headerLen, int payloadLen, int commandCodeIndex, int payloadLengthIndex)
        {
            headerBuffer = new byte[headerLen];
            payloadBuffer = new byte[payloadLen];
            headerLength = headerLen;
            this.commandCodeIndex = commandCodeIndex;
            this.payloadLengthIndex = payloadLengthIndex;
            // The MemoryStream wraps payloadBuffer itself, so bytes written into PayloadBuffer
            // after construction are what the Get methods read.
            reader = new BinaryReader(new MemoryStream(payloadBuffer));
            stringBuilder = new StringBuilder(128);
        }
        #endregion // Protected ctor

        #region IMemoryPoolable
        /// <summary>
        /// Only the read position returns to 0; the bytes of the earlier frame stay in both arrays
        /// until they are overwritten.
        /// </summary>
        public void Reset()
        {
            reader.BaseStream.Position = 0;
        }
        public void Free()
        {
        }
        #endregion // IMemoryPoolable

        #region Public Methods
        public byte[] HeaderBuffer => headerBuffer;
        public byte[] PayloadBuffer => payloadBuffer;

        public byte StartCode => headerBuffer[0];
        public byte Code => headerBuffer[commandCodeIndex];
        public byte PayloadLength => headerBuffer[payloadLengthIndex];
        public uint HeaderLength => headerLength;

        /// <summary>
        /// Each Get call advances the shared cursor, so fields must be read in the order they
        /// appear in the payload; the plain integer reads are little-endian, as BinaryReader always
        /// is.
        /// </summary>
        public bool GetBool()
        {
            return reader.ReadBoolean();
        }
        public byte GetByte()
        {
            return reader.ReadByte();
        }
        public sbyte GetSByte()
        {
            return reader.ReadSByte();
        }
        public short GetShort()
        {
            return reader.ReadInt16();
        }
        public ushort GetUShort()
        {
            return reader.ReadUInt16();
        }
        public int GetInt()
        {
            return reader.ReadInt32();
        }
        public uint GetUInt()
        {
            return reader.ReadUInt32();
        }

        public ushort GetUShortBigEndian()
        {
            return BinaryReaderHelpers.ReadUInt16BigEndian(reader);
        }

        /// <summary>
        /// Reads bytes up to a zero terminator, which is consumed but not returned, and maps each
        /// byte straight to the char of the same value. If the stream ends before a zero, ReadByte
        /// throws EndOfStreamException.
        /// </summary>
        public string GetString()
        {
            stringBuilder.Clear();
            byte b;
            while ((b = reader.ReadByte()) != 0)
            {
                stringBuilder.Append((char)b);
            }
            return stringBuilder.ToString();
        }
        #endregion // Public Methods

        #region Debug utilities
        /// <summary>
        /// Formats header bytes, then PayloadLength payload bytes, then the single byte just past
        /// them as a separate trailing field, all as two-digit hex.
        /// </summary>
        public override string ToString()
        {
            StringBuilder msg = new StringBuilder();
            foreach (byte c in HeaderBuffer)
            {
                msg.AppendFormat(CultureInfo.InvariantCulture, "{0:x2} ", c);
            }
            msg.Append("| ");
            for (int i = 0; i < PayloadLength; ++i)
            {
                msg.AppendFormat(CultureInfo.InvariantCulture, "{0:x2} ", PayloadBuffer[i]);
            }
            msg.Append("| ");
            msg.AppendFormat(CultureInfo.InvariantCulture, "{0:x2} ", PayloadBuffer[PayloadLength]);
            return msg.ToString();
        }
        #endregion // Debug utilities

        #region IDisposable
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Disposing the reader also disposes the MemoryStream it wraps; the arrays stay
                // readable.
                reader?.Dispose();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion // IDisposable

        #region Private members
        private readonly uint headerLength;
        private readonly int commandCodeIndex;
        private readonly int payloadLengthIndex;
        private readonly byte[] headerBuffer;
        private readonly byte[] payloadBuffer;
        private readonly BinaryReader reader;

        private readonly StringBuilder stringBuilder;
        #endregion // Private members
    }
}
