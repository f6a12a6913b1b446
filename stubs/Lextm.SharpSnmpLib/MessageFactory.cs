// Stand-in for the message encoding of the #SNMP library (Lextm.SharpSnmpLib.Messaging), which no
// package registry here serves: v1/v2c GET, GET NEXT and response messages read from and written to
// their BER bytes (MessageFactory.ParseMessages, ToBytes), as the agent's UDP listener needs them.

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Lextm.SharpSnmpLib
{
    /// <summary>
    /// The answer of a GET NEXT past the agent's last object (v2c).
    /// </summary>
    public sealed class EndOfMibView : ISnmpData
    {
        public SnmpType TypeCode => SnmpType.EndOfMibView;

        public override bool Equals(object obj) => obj is EndOfMibView;

        public override int GetHashCode() => (int)SnmpType.EndOfMibView;

        public override string ToString() => "EndOfMibView";
    }
}

namespace Lextm.SharpSnmpLib.Messaging
{
    /// <summary>
    /// A v1/v2c message (community, one PDU).
    /// </summary>
    public abstract class PduMessage : ISnmpMessage
    {
        protected PduMessage(SnmpType type, int requestId, VersionCode version, OctetString community,
            ErrorCode error, int index, IList<Variable> variables)
        {
            Version = version;
            Parameters = new SecurityParameters(community);
            Pdu = new SnmpPdu(type, requestId, (int)error, index, variables ?? new List<Variable>());
        }

        public VersionCode Version { get; }

        public SecurityParameters Parameters { get; }

        public ISnmpPdu Pdu { get; }

        /// <summary>
        /// The community (v1/v2c).
        /// </summary>
        public OctetString Community => Parameters.UserName;

        public int RequestId => Pdu.RequestId.ToInt32();

        /// <summary>
        /// The message as BER bytes.
        /// </summary>
        public byte[] ToBytes()
        {
            var bindings = new MemoryStream();
            foreach (Variable variable in Pdu.Variables)
            {
                Ber.Write(bindings, 0x30, Ber.Concat(Ber.Encode(variable.Id), Ber.Encode(variable.Data)));
            }

            byte[] pdu = Ber.Concat(Ber.Encode(Pdu.RequestId), Ber.Encode(Pdu.ErrorStatus), Ber.Encode(Pdu.ErrorIndex),
                Ber.Tlv(0x30, bindings.ToArray()));
            return Ber.Tlv(0x30, Ber.Concat(Ber.Encode(new Integer32((int)Version)), Ber.Encode(Community),
                Ber.Tlv((byte)Pdu.TypeCode, pdu)));
        }

        private sealed class SnmpPdu : ISnmpPdu
        {
            public SnmpPdu(SnmpType type, int requestId, int errorStatus, int errorIndex, IList<Variable> variables)
            {
                TypeCode = type;
                RequestId = new Integer32(requestId);
                ErrorStatus = new Integer32(errorStatus);
                ErrorIndex = new Integer32(errorIndex);
                Variables = variables;
            }

            public SnmpType TypeCode { get; }

            public Integer32 RequestId { get; }

            public Integer32 ErrorStatus { get; }

            public Integer32 ErrorIndex { get; }

            public IList<Variable> Variables { get; }
        }
    }

    public sealed class GetRequestMessage : PduMessage
    {
        public GetRequestMessage(int requestId, VersionCode version, OctetString community, IList<Variable> variables)
            : base(SnmpType.GetRequestPdu, requestId, version, community, ErrorCode.NoError, 0, variables)
        {
        }
    }

    public sealed class GetNextRequestMessage : PduMessage
    {
        public GetNextRequestMessage(int requestId, VersionCode version, OctetString community, IList<Variable> variables)
            : base(SnmpType.GetNextRequestPdu, requestId, version, community, ErrorCode.NoError, 0, variables)
        {
        }
    }

    public sealed class ResponseMessage : PduMessage
    {
        public ResponseMessage(int requestId, VersionCode version, OctetString community, ErrorCode error, int index,
            IList<Variable> variables)
            : base(SnmpType.ResponsePdu, requestId, version, community, error, index, variables)
        {
        }
    }

    /// <summary>
    /// A message of a PDU type this stand-in does not tell apart (SET, GET BULK, traps).
    /// </summary>
    public sealed class OtherPduMessage : PduMessage
    {
        public OtherPduMessage(SnmpType type, int requestId, VersionCode version, OctetString community, IList<Variable> variables)
            : base(type, requestId, version, community, ErrorCode.NoError, 0, variables)
        {
        }
    }

    public static class MessageFactory
    {
        /// <summary>
        /// The v1/v2c messages in <paramref name="buffer"/>; throws on bytes that are no such message.
        /// </summary>
        public static IList<ISnmpMessage> ParseMessages(byte[] buffer, int index, int length)
        {
            var messages = new List<ISnmpMessage>();
            var reader = new Ber.Reader(buffer, index, index + length);
            while (!reader.AtEnd)
            {
                var message = reader.Read(0x30);
                var version = (VersionCode)((Integer32)message.ReadData()).ToInt32();
                if (version != VersionCode.V1 && version != VersionCode.V2)
                {
                    throw new InvalidDataException($"SNMP version {version} is not handled.");
                }

                var community = (OctetString)message.ReadData();
                byte tag;
                var pdu = message.Read(out tag);
                int requestId = ((Integer32)pdu.ReadData()).ToInt32();
                var error = (ErrorCode)((Integer32)pdu.ReadData()).ToInt32();
                int errorIndex = ((Integer32)pdu.ReadData()).ToInt32();
                var variables = new List<Variable>();
                var bindings = pdu.Read(0x30);
                while (!bindings.AtEnd)
                {
                    var binding = bindings.Read(0x30);
                    variables.Add(new Variable((ObjectIdentifier)binding.ReadData(), binding.ReadData()));
                }

                switch ((SnmpType)tag)
                {
                    case SnmpType.GetRequestPdu:
                        messages.Add(new GetRequestMessage(requestId, version, community, variables));
                        break;
                    case SnmpType.GetNextRequestPdu:
                        messages.Add(new GetNextRequestMessage(requestId, version, community, variables));
                        break;
                    case SnmpType.ResponsePdu:
                        messages.Add(new ResponseMessage(requestId, version, community, error, errorIndex, variables));
                        break;
                    default:
                        messages.Add(new OtherPduMessage((SnmpType)tag, requestId, version, community, variables));
                        break;
                }
            }

            return messages;
        }
    }

    /// <summary>
    /// BER (X.690) encoding of the SNMP data types.
    /// </summary>
    internal static class Ber
    {
        public static byte[] Concat(params byte[][] parts) => parts.SelectMany(p => p).ToArray();

        public static void Write(Stream stream, byte tag, byte[] content)
        {
            byte[] tlv = Tlv(tag, content);
            stream.Write(tlv, 0, tlv.Length);
        }

        public static byte[] Tlv(byte tag, byte[] content)
        {
            var bytes = new List<byte> { tag };
            int length = content.Length;
            if (length < 0x80)
            {
                bytes.Add((byte)length);
            }
            else
            {
                var lengthBytes = new List<byte>();
                for (int rest = length; rest > 0; rest >>= 8)
                {
                    lengthBytes.Insert(0, (byte)rest);
                }

                bytes.Add((byte)(0x80 | lengthBytes.Count));
                bytes.AddRange(lengthBytes);
            }

            bytes.AddRange(content);
            return bytes.ToArray();
        }

        public static byte[] Encode(ISnmpData data)
        {
            switch (data)
            {
                case null:
                    return new byte[] { 0x05, 0x00 };
                case Integer32 integer:
                    return Tlv(0x02, Signed(integer.ToInt32()));
                case OctetString text:
                    return Tlv(0x04, text.GetRaw());
                case ObjectIdentifier id:
                    return Tlv(0x06, Arcs(id.ToNumerical()));
                case Counter32 counter:
                    return Tlv(0x41, Unsigned(counter.ToUInt32()));
                case Gauge32 gauge:
                    return Tlv(0x42, Unsigned(gauge.ToUInt32()));
                case TimeTicks ticks:
                    return Tlv(0x43, Unsigned(ticks.ToUInt32()));
                default:
                    // NoSuchObject, EndOfMibView: a tag and no content.
                    return Tlv((byte)data.TypeCode, new byte[0]);
            }
        }

        private static byte[] Signed(int value)
        {
            var bytes = BitConverter.GetBytes(value).Reverse().ToList();
            while (bytes.Count > 1 && ((bytes[0] == 0x00 && bytes[1] < 0x80) || (bytes[0] == 0xFF && bytes[1] >= 0x80)))
            {
                bytes.RemoveAt(0);
            }

            return bytes.ToArray();
        }

        private static byte[] Unsigned(uint value)
        {
            var bytes = BitConverter.GetBytes((long)value).Reverse().ToList();
            while (bytes.Count > 1 && bytes[0] == 0x00 && bytes[1] < 0x80)
            {
                bytes.RemoveAt(0);
            }

            return bytes.ToArray();
        }

        private static byte[] Arcs(uint[] arcs)
        {
            var bytes = new List<byte>();
            var values = new List<uint> { arcs[0] * 40 + arcs[1] };
            values.AddRange(arcs.Skip(2));
            foreach (uint value in values)
            {
                var arc = new List<byte> { (byte)(value & 0x7F) };
                for (uint rest = value >> 7; rest > 0; rest >>= 7)
                {
                    arc.Insert(0, (byte)(0x80 | (rest & 0x7F)));
                }

                bytes.AddRange(arc);
            }

            return bytes.ToArray();
        }

        internal sealed class Reader
        {
            private readonly byte[] buffer;
            private readonly int end;
            private int position;

            public Reader(byte[] buffer, int start, int end)
            {
                this.buffer = buffer;
                position = start;
                this.end = end;
            }

            public bool AtEnd => position >= end;

            public Reader Read(byte expectedTag)
            {
                byte tag;
                Reader content = Read(out tag);
                if (tag != expectedTag)
                {
                    throw new InvalidDataException($"BER tag 0x{tag:X2} where 0x{expectedTag:X2} was expected.");
                }

                return content;
            }

            public Reader Read(out byte tag)
            {
                int length;
                int start = Header(out tag, out length);
                position = start + length;
                return new Reader(buffer, start, start + length);
            }

            public ISnmpData ReadData()
            {
                byte tag;
                int length;
                int start = Header(out tag, out length);
                position = start + length;
                byte[] content = new byte[length];
                Array.Copy(buffer, start, content, 0, length);
                switch ((SnmpType)tag)
                {
                    case SnmpType.Integer32:
                        long signed = content.Length > 0 && content[0] >= 0x80 ? -1 : 0;
                        foreach (byte b in content)
                        {
                            signed = (signed << 8) | b;
                        }

                        return new Integer32((int)signed);
                    case SnmpType.OctetString:
                        return new OctetString(content);
                    case SnmpType.Null:
                        return null;
                    case SnmpType.ObjectIdentifier:
                        var arcs = new List<uint>();
                        uint value = 0;
                        foreach (byte b in content)
                        {
                            value = (value << 7) | (uint)(b & 0x7F);
                            if (b < 0x80)
                            {
                                if (arcs.Count == 0)
                                {
                                    arcs.Add(value < 80 ? value / 40 : 2);
                                    arcs.Add(value < 80 ? value % 40 : value - 80);
                                }
                                else
                                {
                                    arcs.Add(value);
                                }

                                value = 0;
                            }
                        }

                        return new ObjectIdentifier(arcs.ToArray());
                    case SnmpType.Counter32:
                        return new Counter32(UnsignedValue(content));
                    case SnmpType.Gauge32:
                        return new Gauge32(UnsignedValue(content));
                    case SnmpType.TimeTicks:
                        return new TimeTicks(UnsignedValue(content));
                    case SnmpType.NoSuchObject:
                        return new NoSuchObject();
                    case SnmpType.EndOfMibView:
                        return new EndOfMibView();
                    default:
                        throw new InvalidDataException($"BER tag 0x{tag:X2} is no SNMP type handled here.");
                }
            }

            private static uint UnsignedValue(byte[] content)
            {
                ulong value = 0;
                foreach (byte b in content)
                {
                    value = (value << 8) | b;
                }

                return (uint)value;
            }

            private int Header(out byte tag, out int length)
            {
                if (position + 2 > end)
                {
                    throw new InvalidDataException("BER data ends early.");
                }

                tag = buffer[position++];
                length = buffer[position++];
                if (length >= 0x80)
                {
                    int count = length & 0x7F;
                    length = 0;
                    for (int i = 0; i < count; i++)
                    {
                        length = (length << 8) | buffer[position++];
                    }
                }

                if (length < 0 || position + length > end)
                {
                    throw new InvalidDataException("BER length runs past the data.");
                }

                return position;
            }
        }
    }
}
