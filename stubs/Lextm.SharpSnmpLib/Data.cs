// Stand-in for the SNMP data types of the #SNMP library (Lextm.SharpSnmpLib), which no package
// registry here serves: the types the Snmp part builds its answers from, each holding its value and
// its SNMP type code.

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Lextm.SharpSnmpLib
{
    /// <summary>
    /// SNMP type codes (the ASN.1/BER tags of the data types and PDUs).
    /// </summary>
    public enum SnmpType
    {
        Integer32 = 0x02,
        OctetString = 0x04,
        Null = 0x05,
        ObjectIdentifier = 0x06,
        IPAddress = 0x40,
        Counter32 = 0x41,
        Gauge32 = 0x42,
        TimeTicks = 0x43,
        NoSuchObject = 0x80,
        NoSuchInstance = 0x81,
        EndOfMibView = 0x82,
        GetRequestPdu = 0xA0,
        GetNextRequestPdu = 0xA1,
        ResponsePdu = 0xA2,
        SetRequestPdu = 0xA3,
        GetBulkRequestPdu = 0xA5,
        Unknown = 0xFFFF
    }

    /// <summary>
    /// SNMP protocol versions.
    /// </summary>
    public enum VersionCode
    {
        V1 = 0,
        V2 = 1,
        V3 = 3
    }

    /// <summary>
    /// Error status of a response PDU.
    /// </summary>
    public enum ErrorCode
    {
        NoError = 0,
        TooBig = 1,
        NoSuchName = 2,
        BadValue = 3,
        ReadOnly = 4,
        GenError = 5,
        NoAccess = 6,
        WrongType = 7,
        NotWritable = 17
    }

    /// <summary>
    /// An SNMP value.
    /// </summary>
    public interface ISnmpData
    {
        SnmpType TypeCode { get; }
    }

    public static class SnmpDataExtension
    {
        /// <summary>
        /// The error code an error status value stands for.
        /// </summary>
        public static ErrorCode ToErrorCode(this ISnmpData data)
        {
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }

            var integer = data as Integer32;
            if (integer == null)
            {
                throw new ArgumentException("An error status is an Integer32.", nameof(data));
            }

            return (ErrorCode)integer.ToInt32();
        }
    }

    public sealed class Integer32 : ISnmpData, IEquatable<Integer32>
    {
        private readonly int value;

        public Integer32(int value)
        {
            this.value = value;
        }

        public SnmpType TypeCode => SnmpType.Integer32;

        public int ToInt32() => value;

        public bool Equals(Integer32 other) => other != null && other.value == value;

        public override bool Equals(object obj) => Equals(obj as Integer32);

        public override int GetHashCode() => value;

        public override string ToString() => value.ToString();
    }

    public sealed class Counter32 : ISnmpData, IEquatable<Counter32>
    {
        private readonly uint value;

        public Counter32(uint value)
        {
            this.value = value;
        }

        /// <summary>
        /// Counters wrap at 2^32: the low 32 bits of the count are kept.
        /// </summary>
        public Counter32(long value)
        {
            this.value = unchecked((uint)value);
        }

        public SnmpType TypeCode => SnmpType.Counter32;

        public uint ToUInt32() => value;

        public bool Equals(Counter32 other) => other != null && other.value == value;

        public override bool Equals(object obj) => Equals(obj as Counter32);

        public override int GetHashCode() => value.GetHashCode();

        public override string ToString() => value.ToString();
    }

    public sealed class Gauge32 : ISnmpData, IEquatable<Gauge32>
    {
        private readonly uint value;

        public Gauge32(uint value)
        {
            this.value = value;
        }

        /// <summary>
        /// A gauge latches at its maximum: a larger value reads as 2^32 - 1.
        /// </summary>
        public Gauge32(long value)
        {
            if (value < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(value));
            }

            this.value = value > uint.MaxValue ? uint.MaxValue : (uint)value;
        }

        public SnmpType TypeCode => SnmpType.Gauge32;

        public uint ToUInt32() => value;

        public bool Equals(Gauge32 other) => other != null && other.value == value;

        public override bool Equals(object obj) => Equals(obj as Gauge32);

        public override int GetHashCode() => value.GetHashCode();

        public override string ToString() => value.ToString();
    }

    /// <summary>
    /// Time in hundredths of a second.
    /// </summary>
    public sealed class TimeTicks : ISnmpData, IEquatable<TimeTicks>
    {
        private readonly uint value;

        public TimeTicks(uint value)
        {
            this.value = value;
        }

        public SnmpType TypeCode => SnmpType.TimeTicks;

        public uint ToUInt32() => value;

        public TimeSpan ToTimeSpan() => TimeSpan.FromMilliseconds(value * 10.0);

        public bool Equals(TimeTicks other) => other != null && other.value == value;

        public override bool Equals(object obj) => Equals(obj as TimeTicks);

        public override int GetHashCode() => value.GetHashCode();

        public override string ToString() => value.ToString();
    }

    public sealed class OctetString : ISnmpData, IEquatable<OctetString>
    {
        private readonly byte[] raw;

        public OctetString(string text)
            : this(text, Encoding.UTF8)
        {
        }

        public OctetString(string text, Encoding encoding)
        {
            if (text == null)
            {
                throw new ArgumentNullException(nameof(text));
            }

            raw = encoding.GetBytes(text);
        }

        public OctetString(byte[] raw)
        {
            if (raw == null)
            {
                throw new ArgumentNullException(nameof(raw));
            }

            this.raw = (byte[])raw.Clone();
        }

        public static OctetString Empty => new OctetString(new byte[0]);

        public SnmpType TypeCode => SnmpType.OctetString;

        public byte[] GetRaw() => (byte[])raw.Clone();

        public bool Equals(OctetString other) => other != null && other.raw.SequenceEqual(raw);

        public override bool Equals(object obj) => Equals(obj as OctetString);

        public override int GetHashCode() => raw.Aggregate(17, (hash, b) => hash * 31 + b);

        public override string ToString() => Encoding.UTF8.GetString(raw);
    }

    /// <summary>
    /// An OID such as 1.3.6.1.2.1.1.3.0; OIDs sort arc by arc (lexicographic order).
    /// </summary>
    public sealed class ObjectIdentifier : ISnmpData, IEquatable<ObjectIdentifier>, IComparable<ObjectIdentifier>
    {
        private readonly uint[] arcs;

        public ObjectIdentifier(string text)
        {
            if (text == null)
            {
                throw new ArgumentNullException(nameof(text));
            }

            string[] parts = text.Split('.');
            arcs = new uint[parts.Length];
            for (int i = 0; i < parts.Length; i++)
            {
                if (!uint.TryParse(parts[i], out arcs[i]))
                {
                    throw new ArgumentException($"'{text}' is not an object identifier.", nameof(text));
                }
            }

            if (arcs.Length < 2)
            {
                throw new ArgumentException($"'{text}' has fewer than two arcs.", nameof(text));
            }
        }

        public ObjectIdentifier(uint[] arcs)
        {
            if (arcs == null)
            {
                throw new ArgumentNullException(nameof(arcs));
            }

            this.arcs = (uint[])arcs.Clone();
        }

        public SnmpType TypeCode => SnmpType.ObjectIdentifier;

        public uint[] ToNumerical() => (uint[])arcs.Clone();

        public int CompareTo(ObjectIdentifier other)
        {
            if (other == null)
            {
                return 1;
            }

            int shorter = Math.Min(arcs.Length, other.arcs.Length);
            for (int i = 0; i < shorter; i++)
            {
                int compare = arcs[i].CompareTo(other.arcs[i]);
                if (compare != 0)
                {
                    return compare;
                }
            }

            return arcs.Length.CompareTo(other.arcs.Length);
        }

        public bool Equals(ObjectIdentifier other) => other != null && other.arcs.SequenceEqual(arcs);

        public override bool Equals(object obj) => Equals(obj as ObjectIdentifier);

        public override int GetHashCode() => arcs.Aggregate(17, (hash, arc) => hash * 31 + (int)arc);

        public override string ToString() => string.Join(".", arcs);

        public static bool operator ==(ObjectIdentifier left, ObjectIdentifier right) => Equals(left, right);

        public static bool operator !=(ObjectIdentifier left, ObjectIdentifier right) => !Equals(left, right);
    }

    /// <summary>
    /// The answer for an OID that no object of the agent serves.
    /// </summary>
    public sealed class NoSuchObject : ISnmpData
    {
        public SnmpType TypeCode => SnmpType.NoSuchObject;

        public override bool Equals(object obj) => obj is NoSuchObject;

        public override int GetHashCode() => (int)SnmpType.NoSuchObject;

        public override string ToString() => "NoSuchObject";
    }

    /// <summary>
    /// A variable binding: an OID and its value.
    /// </summary>
    public sealed class Variable
    {
        public Variable(ObjectIdentifier id, ISnmpData data)
        {
            Id = id ?? throw new ArgumentNullException(nameof(id));
            Data = data;
        }

        public ObjectIdentifier Id { get; }

        public ISnmpData Data { get; }

        public override string ToString() => $"{Id}: {Data}";
    }
}
