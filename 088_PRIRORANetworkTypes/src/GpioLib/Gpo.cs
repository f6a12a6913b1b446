/*
 * Defines an output-pin command value (Gpo: a pin number plus an on, off or pulse state) and a
 * collection holding at most one command per pin, sorted by pin number. Gpo compares, equates and
 * hashes by pin number alone. GpoCollection builds its count-then-position comparison, equality
 * and hash on top of that, so states never affect equality at either level. AddGpo is the path
 * that keeps pins unique, and an after-deserialization hook makes sure the list exists. Both types
 * carry DataContract and protobuf-net tags.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.Serialization;
using System.Text;

using ProtoBuf;

using PRIRORA.NetworkTypes.OutputActionLib;

namespace PRIRORA.NetworkTypes.GpioLib
{
    [DataContract]
    [ProtoContract]
    public class Gpo : IComparable
    {
        /// <summary>
        /// The field is readonly, so its value is fixed at construction; the private parameterless
        /// constructor is there for serializers.
        /// </summary>
        [DataMember]
        [ProtoMember(1)]
        private readonly int m_number;

        [DataMember]
        [ProtoMember(2)]
        private readonly State m_status;

        /// <summary>
        /// Leaves pin 0 and State.Unknown, which is the enum's zero value.
        /// </summary>
        private Gpo()
        { }

        public Gpo(int number, State status)
        {
            this.m_number = number;
            this.m_status = status;
        }

        public int Number
        {
            get { return m_number; }
        }

        public State Status
        {
            get { return m_status; }
        }

        #region Compare Methods

        /// <summary>
        /// Orders by pin number only; for example, pin 6 against pin 2 returns 4. A null argument
        /// returns 1, and an argument that is not a Gpo throws ArgumentException.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (null == obj)
            {
                return 1;
            }

            var gpio = obj as Gpo;
            if (ReferenceEquals(gpio, null))
            {
                throw new ArgumentException("Argument not of type Gpio", "obj");
            }

            if (ReferenceEquals(this, gpio))
            {
                return 0;
            }

            return Number - gpio.Number;
        }

        /// <summary>
        /// Uses a number-only hash, consistent with Equals, which ignores Status.
        /// </summary>
        public override int GetHashCode()
        {
            return m_number.GetHashCode();
        }

        /// <summary>
        /// Private, but every relational operator and Equals(Gpo) go through it: the same reference
        /// or two nulls give 0, a null left side gives -1, and a null right side gives 1.
        /// </summary>
        private static int Compare(Gpo left, Gpo right)
        {
            if (ReferenceEquals(left, right))
            {
                return 0;
            }

            if (ReferenceEquals(left, null))
            {
                return -1;
            }

            return left.CompareTo(right);
        }

        /// <summary>
        /// [5:On] equals [5:PulseOff], because only pin numbers are compared; a null or non-Gpo
        /// argument returns false.
        /// </summary>
        public override bool Equals(object obj)
        {
            var check = obj as Gpo;
            if (ReferenceEquals(check, null))
            {
                return false;
            }

            return 0 == CompareTo(check);
        }

        public bool Equals(Gpo other)
        {
            return 0 == Compare(this, other);
        }

        /// <summary>
        /// Null equals only null; otherwise the pin-number equality applies.
        /// </summary>
        public static bool operator ==(Gpo left, Gpo right)
        {
            if (ReferenceEquals(left, null))
            {
                return ReferenceEquals(right, null);
            }
            return left.Equals(right);
        }

        public static bool operator !=(Gpo left, Gpo right)
        {
            return !(left == right);
        }

        public static bool operator <(Gpo left, Gpo right)
        {
            return (Compare(left, right) < 0);
        }

        public static bool operator >(Gpo left, Gpo right)
        {
            return (Compare(left, right) > 0);
        }

        public static bool operator <=(Gpo left, Gpo right)
        {
            return (Compare(left, right) <= 0);
        }

        public static bool operator >=(Gpo left, Gpo right)
        {
            return (Compare(left, right) >= 0);
        }

        #endregion Compare Methods

        public override string ToString()
        {
            return "[" + m_number + ":" + m_status + "]";
        }

        /// <summary>
        /// Unknown (0) is the default and the value GetGpoState reports for a pin with no entry.
        /// </summary>
        public enum State
        {
            Unknown = 0,
            On = 1,
            Off = 2,
            PulseOn = 3,
            PulseOff = 4
        }
    }

    [DataContract]
    [ProtoContract]
    public class GpoCollection : IOutputActionData, IComparable
    {
        /// <summary>
        /// Stays sorted by Number and unique per pin when filled through AddGpo. The field is not
        /// readonly because the deserialization hook may have to assign it.
        /// </summary>
        [DataMember]
        [ProtoMember(1)]
        private List<Gpo> m_gpoList;

        public GpoCollection()
        {
            m_gpoList = new List<Gpo>();
        }

        public GpoCollection(Gpo gpo)
            : this()
        {
            AddGpo(gpo);
        }

        /// <summary>
        /// Keeps the caller's list itself and sorts it in place, so the caller sees the new order;
        /// any duplicate pins in it stay.
        /// </summary>
        public GpoCollection(List<Gpo> gpoList)
        {
            m_gpoList = gpoList;
            m_gpoList.Sort();
        }

        /// <summary>
        /// Removes any entry for the same pin, adds the new one and re-sorts; adding [1:PulseOn] to
        /// [[1:Off][3:On]] yields [[1:PulseOn][3:On]].
        /// </summary>
        public void AddGpo(Gpo gpo)
        {
            m_gpoList.RemoveAll(p => p.Number == gpo.Number);
            m_gpoList.Add(gpo);
            m_gpoList.Sort();
        }

        public ReadOnlyCollection<Gpo> GpoList
        {
            get
            {
                return m_gpoList.AsReadOnly();
            }
        }

        /// <summary>
        /// Returns State.Unknown when the pin has no entry.
        /// </summary>
        public Gpo.State GetGpoState(int gpoNum)
        {
            var gpo = m_gpoList.Find(p => p.Number == gpoNum);
            return (gpo != null) ? gpo.Status : Gpo.State.Unknown;
        }

        /// <summary>
        /// Compares counts first, so [[1:On]] sorts before [[0:On][9:On]]. With equal counts, pins
        /// are compared pairwise in sorted order, and the first non-zero difference is returned.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (null == obj)
            {
                return 1;
            }

            var gpoCollection = obj as GpoCollection;
            if (ReferenceEquals(gpoCollection, null))
            {
                throw new ArgumentException("Argument not of type GpoCollection", "obj");
            }

            if (ReferenceEquals(this, gpoCollection))
            {
                return 0;
            }

            if (null == GpoList)
            {
                return -1;
            }

            var diff = GpoList.Count - gpoCollection.GpoList.Count;
            if (0 != diff)
            {
                return diff;
            }

            for (var i = 0; i < GpoList.Count; i++)
            {
                diff = GpoList[i].CompareTo(gpoCollection.GpoList[i]);
                if (0 != diff)
                {
                    break;
                }
            }

            return diff;
        }

        /// <summary>
        /// XORs the count hash with each item's pin hash, so collections that compare as equal get
        /// the same value.
        /// </summary>
        public override int GetHashCode()
        {
            var hashCode = GpoList.Count.GetHashCode();
            foreach (var item in GpoList)
            {
                hashCode = hashCode ^ item.GetHashCode();
            }

            return hashCode;
        }

        public static int Compare(GpoCollection left, GpoCollection right)
        {
            if (ReferenceEquals(left, right))
            {
                return 0;
            }

            if (ReferenceEquals(left, null))
            {
                return -1;
            }

            return left.CompareTo(right);
        }

        public override bool Equals(object obj)
        {
            var check = obj as GpoCollection;
            if (ReferenceEquals(check, null))
            {
                return false;
            }

            return 0 == CompareTo(check);
        }

        public bool Equals(GpoCollection other)
        {
            return 0 == Compare(this, other);
        }

        public static bool operator ==(GpoCollection left, GpoCollection right)
        {
            if (ReferenceEquals(left, null))
            {
                return ReferenceEquals(right, null);
            }
            return left.Equals(right);
        }

        public static bool operator !=(GpoCollection left, GpoCollection right)
        {
            return !(left == right);
        }

        public static bool operator <(GpoCollection left, GpoCollection right)
        {
            return (Compare(left, right) < 0);
        }

        public static bool operator >(GpoCollection left, GpoCollection right)
        {
            return (Compare(left, right) > 0);
        }

        public static bool operator <=(GpoCollection left, GpoCollection right)
        {
            return (Compare(left, right) <= 0);
        }

        public static bool operator >=(GpoCollection left, GpoCollection right)
        {
            return (Compare(left, right) >= 0);
        }

        /// <summary>
        /// Prefixes the full type name, giving text such as
        /// PRIRORA.NetworkTypes.GpioLib.GpoCollection[[1:On][2:PulseOff]].
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder("[");
            foreach (var g in m_gpoList)
            {
                sb.AppendFormat(CultureInfo.InvariantCulture, "{0}", g);
            }
            sb.Append("]");

            return base.ToString() + sb;
        }

        /// <summary>
        /// Recreates an empty list when deserialization leaves the field null, which
        /// DataContractSerializer can do because it skips constructors.
        /// </summary>
        [OnDeserialized]
        private void OnDeserialised(StreamingContext context)
        {
            if (m_gpoList == null)
            {
                m_gpoList = new List<Gpo>();
            }
        }
    }
}
