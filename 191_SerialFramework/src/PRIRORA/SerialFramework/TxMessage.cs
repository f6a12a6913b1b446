/*
 * Builds an outgoing frame in a fixed byte array through a BinaryWriter, with a three-byte header
 * whose byte at index 2 is the payload length slot. Callers Reset, write the header (a placeholder
 * at index 2) and the payload with the Add methods, then call End, which patches the length and
 * appends an 8-bit sum. Length and Buffer then give the bytes to send. Reset lets a pooled
 * instance be reused.
 */
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.MemoryPool;
using System;
using System.Globalization;
using System.IO;
using System.Text;

namespace PRIRORA.SerialFramework
{
    #region Messages

    #region TxMessage
    public class TxMessage : IMemoryPoolable, IDisposable
    {
        #region Public Methods
        public byte[] Buffer => buffer;
        /// <summary>
        /// The writer position is the count of bytes written so far, which after End includes the
        /// trailing sum.
        /// </summary>
        public int Length => (int)writer.BaseStream.Position;

        /// <summary>
        /// Only the position rewinds; old bytes remain in the buffer until overwritten.
        /// </summary>
        public void Reset()
        {
            writer.Seek(0, SeekOrigin.Begin);
        }

        public void Free()
        {
        }

        public void AddBool(bool b)
        {
            writer.Write(b);
        }

        public void AddByte(byte b)
        {
            writer.Write(b);
        }

        public void AddSByte(sbyte b)
        {
            writer.Write(b);
        }

        public void AddShort(short s)
        {
            writer.Write(s);
        }

        public void AddUShort(ushort us)
        {
            writer.Write(us);
        }

        public void AddInt(int i)
        {
            writer.Write(i);
        }

        public void AddUInt(uint ui)
        {
            writer.Write(ui);
        }

        public void AddBuffer(byte[] buffer)
        {
            writer.Write(buffer);
        }

        /// <summary>
        /// length is a byte, so one call copies at most 255 bytes.
        /// </summary>
        public void AddBuffer(byte[] buffer, int start, byte length)
        {
            writer.Write(buffer, start, length);
        }

        /// <summary>
        /// Example: 3 header bytes plus 4 payload bytes leave position 7, so size is 4 and goes
        /// into index 2; the sum then covers indexes 0 to 6, or 1 to 6 when crcSkipStartCode is
        /// set, and is written at index 7, making Length 8. The size is cast to a byte, so only its
        /// low 8 bits are stored.
        /// </summary>
        public void End()
        {
            int end = (int)writer.BaseStream.Position;
            int size = end - offset;

            // The length byte is patched before summing, so the checksum covers the final length
            // value.
            writer.BaseStream.Position = payloadLengthIndex;
            writer.Write((byte)size);
            writer.BaseStream.Position = end;

            byte sum = 0;
            int msgLength = Length;
            int start = crcSkipStartCode ? 1 : 0;

            for (int i = start; i < msgLength; ++i)
            {
                // The sum is held in a byte and, in the default unchecked context, wraps modulo
                // 256.
                sum += buffer[i];
            }

            writer.Write(sum);
        }
        #endregion // Public Methods

        #region Protected ctor
        /// <summary>
        /// bufferSize caps the whole frame; writing past it makes the fixed MemoryStream throw.
        /// </summary>
        protected TxMessage(int bufferSize, bool crcSkipStartCode)
        {
            buffer = new byte[bufferSize];
            writer = new BinaryWriter(new MemoryStream(buffer));
            this.crcSkipStartCode = crcSkipStartCode;
        }
        #endregion // Protected ctor

        #region Debug utilities
        /// <summary>
        /// Assumes End has run: the last byte is shown on its own as the sum, after the header and
        /// payload groups.
        /// </summary>
        public override string ToString()
        {
            StringBuilder msg = new StringBuilder();
            for (int i = 0; i < offset; ++i)
            {
                msg.AppendFormat(CultureInfo.InvariantCulture, "{0:x2} ", Buffer[i]);
            }
            msg.Append("| ");
            for (int i = offset; i < (Length - 1); ++i)
            {
                msg.AppendFormat(CultureInfo.InvariantCulture, "{0:x2} ", Buffer[i]);
            }
            msg.Append("| ");
            msg.AppendFormat(CultureInfo.InvariantCulture, "{0:x2} ", Buffer[Length - 1]);
            return msg.ToString();
        }
        #endregion // Debug utilities

        #region IDisposable
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                writer?.Dispose();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion // IDisposable

        #region Private Members
        /// <summary>
        /// Fixed layout shared by End and ToString: length slot at index 2, payload from index 3.
        /// </summary>
        private const int payloadLengthIndex = 2;
        private const int offset = 3;

        private readonly byte[] buffer;
        private readonly BinaryWriter writer;
        private readonly bool crcSkipStartCode;
        #endregion // Private Members
    }
    #endregion // TxMessage

    #endregion // Messages
}
