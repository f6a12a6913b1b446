/*
 * Identifiers held as byte arrays and compared by content. ByteArrayId copies its bytes in when it
 * is built, from either a managed array or a native pointer. It computes its hash once from that
 * copy and hands out only clones, so callers cannot alter the stored bytes. Id64 and DeviceId fix
 * the length at eight bytes, and Id64 zero-pads shorter managed input through ValidateAndPad.
 * InstanceId pairs a DeviceId copied from a native instance id with a 16-bit process id.
 */
using System;
using System.Runtime.InteropServices;

namespace SolteRen
{
    public partial class ByteArrayId : IEquatable<ByteArrayId>
    {
        /// <summary>
        /// A null array throws ArgumentNullException; otherwise the hash is computed from the
        /// private copy, so it always matches the bytes that Equals compares.
        /// </summary>
        public ByteArrayId(byte[] bytes)
        {
            // The array is copied, so a caller that mutates it afterwards changes neither
            // the equality result nor the cached hash.
            m_bytes = bytes == null ? null : (byte[])bytes.Clone();
            if (bytes == null)
            {
                throw new ArgumentNullException("bytes");
            }

            m_hashCode = CalculateHashCode();
        }

        /// <summary>
        /// Copies length bytes from a native id.
        /// </summary>
        internal unsafe ByteArrayId(byte* bytes, ushort length)
        {
            if (bytes == null)
            {
                throw new ArgumentNullException("bytes");
            }

            // A length of zero gives an empty id; Marshal.Copy reads exactly length bytes, so that
            // many must be readable at the pointer.
            m_bytes = new byte[length];
            Marshal.Copy((IntPtr)bytes, m_bytes, 0, length);
            m_hashCode = CalculateHashCode();
        }

        /// <summary>
        /// Copies the id into a native id of length bytes; false when there is nowhere to copy to
        /// or the lengths differ.
        /// </summary>
        protected unsafe bool CopyToUnmanagedArray(byte* destination, ushort length)
        {
            // Copies only on an exact length match, so the id is never truncated or padded into a
            // differently sized destination.
            if (destination == null || length != m_bytes.Length)
            {
                return false;
            }

            Marshal.Copy(m_bytes, 0, (IntPtr)destination, length);
            return true;
        }

        public byte[] Bytes { get { return (byte[])m_bytes.Clone(); } }

        public override string ToString()
        {
            // Two uppercase hex digits per byte with no separator: bytes 0x0A, 0xFF give "0AFF",
            // and an empty id gives an empty string.
            System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();

            foreach (byte b in m_bytes)
                stringBuilder.Append(b.ToString("X2"));

            return stringBuilder.ToString();
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public static bool operator ==(ByteArrayId one, ByteArrayId two)
        {
            if (ReferenceEquals(one, two))
            {
                return true;
            }
            if (ReferenceEquals(one, null))
            {
                return false;
            }

            // Calls the typed Equals, which compares bytes only, so a DeviceId and an Id64 holding
            // the same eight bytes are == even though Equals(object) calls them different.
            return one.Equals(two);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public static bool operator !=(ByteArrayId one, ByteArrayId two)
        {
            return !(one == two);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool Equals(ByteArrayId other)
        {
            if (ReferenceEquals(other, null))
            {
                return false;
            }
            else if (ReferenceEquals(this, other))
            {
                return true;
            }
            byte[] otherBytes = other.m_bytes;
            byte[] bytes = this.m_bytes;
            int count = bytes.Length;

            // Lengths must match before any byte is compared, so ids of different length are never
            // equal, even when one is the other plus trailing zeros.
            if (count != otherBytes.Length)
            {
                return false;
            }
            for (int i = 0; i < count; i++)
            {
                if (bytes[i] != otherBytes[i])
                {
                    return false;
                }
            }
            return true;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public override bool Equals(object obj)
        {
            // Requires the exact same runtime type, which the typed overload and the operators do
            // not.
            if (ReferenceEquals(obj, null) || obj.GetType() != GetType())
            {
                return false;
            }

            return Equals((ByteArrayId)obj);
        }

        public override int GetHashCode()
        {
            return m_hashCode;;
        }

        /// <summary>
        /// Returns the input array itself when it already has the right length, leaving the copy to
        /// the ByteArrayId constructor. Null input, a non-positive length or longer input throws.
        /// </summary>
        protected static byte[] ValidateAndPad(byte[] bytes, int lengthInBytes)
        {
            if (bytes == null)
                throw new ArgumentNullException("bytes");
            if (lengthInBytes <= 0)
                throw new ArgumentException("Length can not be negative", "lengthInBytes");

            int inputLength = bytes.Length;

            if (inputLength > lengthInBytes)
                throw new ArgumentException("bytes");

            if (inputLength == lengthInBytes)
                return bytes;

            // Zero-fills past the input: {1, 2, 3} padded to 8 becomes {1, 2, 3, 0, 0, 0, 0, 0}.
            byte[] newBytes = new byte[lengthInBytes];
            int index;
            for (index = 0; index < bytes.Length; ++index)
                newBytes[index] = bytes[index];
            while (index < lengthInBytes)
                newBytes[index++] = 0;

            return newBytes;
        }

        private byte[] m_bytes;


        /// <summary>
        /// Folds the bytes into little-endian 32-bit chunks of four bytes each, multiplying the
        /// running hash by 397 before XORing in each chunk. For {0x12, 0x34} the one chunk is
        /// 0x3412, and the hash is 0 * 397 ^ 0x3412 = 0x3412. A short last chunk is zero-extended,
        /// so {0x12} and {0x12, 0x00} share a hash, and Equals still tells them apart by length.
        /// </summary>
        private int CalculateHashCode()
        {
            int end = m_bytes.Length;

            int hash = 0;

            for (int Iter = 0; Iter < end; Iter += 4)
            {
                int EndIndex = end - Iter;
                const int CHUNK_SIZE = 4;
                int Count = EndIndex >= CHUNK_SIZE ? CHUNK_SIZE : EndIndex;

                int Chunk = 0; // Process the input CHUNK_SIZE bytes (32 bits) at a time.
                for (int i = Iter, j = 0; j < Count; ++i, ++j)
                    Chunk |= (m_bytes[i] & 0xff) << (j * 8);

                const int HASH_MULTIPLIER = 397;

                hash *= HASH_MULTIPLIER;
                hash ^= Chunk;
            }

            return hash;
        }

        private int m_hashCode;
    }

    public class Id64 : ByteArrayId
    {
        internal unsafe Id64(byte* chars) :
            base(chars, (ushort)8)
        {
            if (chars == null)
            {
                throw new ArgumentNullException("id");
            }
        }

        /// <summary>
        /// Shorter input is zero-padded to eight bytes; longer input throws.
        /// </summary>
        public Id64(byte[] bytes) :
            base(ValidateAndPad(bytes, 8))
        {
        }

        public int LengthInBytes = 8;
    }

    public class DeviceId : ByteArrayId
    {
        internal unsafe DeviceId(dante_device_id* danteDeviceId) :
            base((byte*)danteDeviceId, (ushort)8)
        {
        }

        /// <summary>
        /// True when any byte is non-zero; each read goes through Bytes, which clones the array.
        /// </summary>
        public bool IsValid
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                foreach (byte octet in Bytes)
                {
                    if (octet != 0) return true;
                }

                return false;
            }
        }
    }

    public class InstanceId
    {
        internal unsafe InstanceId(dante_instance_id* danteInstanceId)
            : this(*danteInstanceId)
        {
        }

        /// <summary>
        /// DeviceId copies its eight bytes at once, so the address of this by-value parameter's
        /// field is not kept past the constructor.
        /// </summary>
        internal unsafe InstanceId(dante_instance_id danteInstanceId)
        {
            m_deviceId = new DeviceId(&danteInstanceId.device_id);
            m_processId = danteInstanceId.process_id;
        }

        public DeviceId DanteDeviceId { get { return m_deviceId; } }
        public UInt16 DanteProcessId { get { return m_processId; } }

        public bool IsValid { [return: MarshalAs(UnmanagedType.U1)] get { return m_deviceId.IsValid; } }

        public override string ToString()
        {
            // Prints the device id's hex string, a space, then the decimal process id.
            return String.Format("{0} {1}", m_deviceId, m_processId);
        }

        private DeviceId m_deviceId;
        private UInt16 m_processId;
    }
}
