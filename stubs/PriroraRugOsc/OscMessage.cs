// Stand-in for the OSC message of the maker's Rug.Osc build: built from callers' use; encodes and
// decodes OSC 1.0 packets.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace PRIRORA.PriroraRugOsc.Core
{
    /// <summary>Called with each message that arrives at an attached address.</summary>
    public delegate void OscMessageEvent(OscMessage message);

    /// <summary>
    /// An OSC message: an address and its arguments (int, float, string, byte[], long, double,
    /// bool).
    /// </summary>
    public class OscMessage
    {
        private readonly object[] m_arguments;

        public OscMessage(string address, params object[] args)
        {
            Address = address;
            m_arguments = args ?? new object[0];
        }

        public string Address { get; }

        public int Count => m_arguments.Length;

        public object this[int index] => m_arguments[index];

        public object[] ToArray() => (object[])m_arguments.Clone();

        public override string ToString()
        {
            if (m_arguments.Length == 0)
                return Address;
            return Address + ", " + string.Join(", ", m_arguments.Select(FormatArgument));
        }

        private static string FormatArgument(object arg)
        {
            switch (arg)
            {
                case string s: return "\"" + s + "\"";
                case float f: return f.ToString(CultureInfo.InvariantCulture) + "f";
                case double d: return d.ToString(CultureInfo.InvariantCulture) + "d";
                case long l: return l.ToString(CultureInfo.InvariantCulture) + "L";
                case byte[] b: return "{ Blob: " + BitConverter.ToString(b) + " }";
                case bool b: return b ? "true" : "false";
                default: return Convert.ToString(arg, CultureInfo.InvariantCulture);
            }
        }

        /// <summary>The message as an OSC packet.</summary>
        public byte[] ToByteArray()
        {
            using (var stream = new MemoryStream())
            {
                WriteString(stream, Address);
                var tags = new StringBuilder(",");
                foreach (var arg in m_arguments)
                    tags.Append(TypeTag(arg));
                WriteString(stream, tags.ToString());
                foreach (var arg in m_arguments)
                    WriteArgument(stream, arg);
                return stream.ToArray();
            }
        }

        /// <summary>
        /// Reads a message from an OSC packet; throws FormatException when the packet is not one.
        /// </summary>
        public static OscMessage Read(byte[] bytes, int count)
        {
            int index = 0;
            var address = ReadString(bytes, count, ref index);
            if (!address.StartsWith("/"))
                throw new FormatException("An OSC address must start with '/'.");
            if (index >= count)
                return new OscMessage(address);
            var tags = ReadString(bytes, count, ref index);
            if (!tags.StartsWith(","))
                throw new FormatException("Missing OSC type tag string.");
            var args = new List<object>();
            foreach (var tag in tags.Substring(1))
            {
                switch (tag)
                {
                    case 'i': args.Add(ReadInt32(bytes, count, ref index)); break;
                    case 'f': args.Add(BitConverter.ToSingle(BitConverter.GetBytes(ReadInt32(bytes, count, ref index)), 0)); break;
                    case 's': args.Add(ReadString(bytes, count, ref index)); break;
                    case 'h': args.Add(ReadInt64(bytes, count, ref index)); break;
                    case 'd': args.Add(BitConverter.Int64BitsToDouble(ReadInt64(bytes, count, ref index))); break;
                    case 'b':
                        var length = ReadInt32(bytes, count, ref index);
                        if (length < 0 || index + length > count)
                            throw new FormatException("OSC blob runs past the end of the packet.");
                        var blob = new byte[length];
                        Array.Copy(bytes, index, blob, 0, length);
                        index += Pad4(length);
                        args.Add(blob);
                        break;
                    case 'T': args.Add(true); break;
                    case 'F': args.Add(false); break;
                    default: throw new FormatException("Unsupported OSC type tag '" + tag + "'.");
                }
            }
            return new OscMessage(address, args.ToArray());
        }

        private static char TypeTag(object arg)
        {
            switch (arg)
            {
                case int _: return 'i';
                case float _: return 'f';
                case string _: return 's';
                case byte[] _: return 'b';
                case long _: return 'h';
                case double _: return 'd';
                case bool b: return b ? 'T' : 'F';
                default: throw new ArgumentException("Unsupported OSC argument type " + arg?.GetType());
            }
        }

        private static void WriteArgument(Stream stream, object arg)
        {
            switch (arg)
            {
                case int i: WriteBigEndian(stream, BitConverter.GetBytes(i)); break;
                case float f: WriteBigEndian(stream, BitConverter.GetBytes(f)); break;
                case string s: WriteString(stream, s); break;
                case long l: WriteBigEndian(stream, BitConverter.GetBytes(l)); break;
                case double d: WriteBigEndian(stream, BitConverter.GetBytes(d)); break;
                case byte[] b:
                    WriteBigEndian(stream, BitConverter.GetBytes(b.Length));
                    stream.Write(b, 0, b.Length);
                    stream.Write(new byte[Pad4(b.Length) - b.Length], 0, Pad4(b.Length) - b.Length);
                    break;
            }
        }

        private static void WriteBigEndian(Stream stream, byte[] value)
        {
            if (BitConverter.IsLittleEndian)
                Array.Reverse(value);
            stream.Write(value, 0, value.Length);
        }

        private static void WriteString(Stream stream, string value)
        {
            var bytes = Encoding.UTF8.GetBytes(value);
            stream.Write(bytes, 0, bytes.Length);
            var padding = Pad4(bytes.Length + 1) - bytes.Length;
            stream.Write(new byte[padding], 0, padding);
        }

        private static int Pad4(int length) => (length + 3) & ~3;

        private static string ReadString(byte[] bytes, int count, ref int index)
        {
            int end = Array.IndexOf(bytes, (byte)0, index, count - index);
            if (end < 0)
                throw new FormatException("OSC string is not terminated.");
            var value = Encoding.UTF8.GetString(bytes, index, end - index);
            index += Pad4(end - index + 1);
            return value;
        }

        private static int ReadInt32(byte[] bytes, int count, ref int index)
        {
            if (index + 4 > count)
                throw new FormatException("OSC argument runs past the end of the packet.");
            int value = (bytes[index] << 24) | (bytes[index + 1] << 16) | (bytes[index + 2] << 8) | bytes[index + 3];
            index += 4;
            return value;
        }

        private static long ReadInt64(byte[] bytes, int count, ref int index)
        {
            long high = (uint)ReadInt32(bytes, count, ref index);
            long low = (uint)ReadInt32(bytes, count, ref index);
            return (high << 32) | low;
        }
    }

    /// <summary>Raised for a message whose address has nothing attached.</summary>
    public class UnknownAddressEventArgs : EventArgs
    {
        public UnknownAddressEventArgs(OscMessage message)
        {
            Message = message;
        }

        public OscMessage Message { get; }

        public string Address => Message.Address;
    }
}
