/*
 * Defines an immutable input-pin reading (a pin number plus an edge state) and a collection that
 * keeps at most one reading per pin, sorted ascending by pin number. AddGpi and the list
 * constructor both sort through Gpi.CompareTo, which orders by Number alone, so the collection's
 * CompareTo can pair readings pin by pin. Collection ordering, equality and hashing depend only on
 * the count and the pin numbers. Gpi's own Equals and hash also weigh the edge state, and
 * ContainsAnyOfThese goes through that stricter Gpi equality. Both types carry DataContract and
 * protobuf-net member tags so they can be sent over the wire.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;

using ProtoBuf;

using PRIRORA.NetworkTypes.InputActionLib;

namespace PRIRORA.NetworkTypes.GpioLib
{
    [DataContract]
    [ProtoContract]
    public class Gpi : IComparable
    {
        #region Member Variables

        /// <summary>
        /// The field is readonly, so a Gpi never changes after it is built; to record a new state
        /// for a pin, build a new Gpi and pass it to AddGpi.
        /// </summary>
        [DataMember]
        [ProtoMember(1)]
        private readonly int m_number;

        [DataMember]
        [ProtoMember(2)]
        private readonly State m_status;

        #endregion Members

        #region Constructor

        /// <summary>
        /// Parameterless constructor for serializers; until they fill the fields, an instance built
        /// this way has pin 0 and State.Unknown.
        /// </summary>
        private Gpi()
        { }

        public Gpi(int number, State status)
        {
            this.m_number = number;
            this.m_status = status;
        }

        #endregion Constructor

        #region Properties

        public int Number
        {
            get { return m_number; }
        }

        public State Status
        {
            get { return m_status; }
        }

        #endregion Properties

        #region Compare Methods

        /// <summary>
        /// Orders by pin number only and ignores Status, so [2:RisingEdge] and [2:FallingEdge]
        /// compare as 0 even though Equals says they differ. A null argument returns 1, and an
        /// argument that is not a Gpi throws ArgumentException. Example: pin 3 against pin 7
        /// returns 3 - 7 = -4.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (null == obj)
            {
                return 1;
            }

            var gpio = obj as Gpi;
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
        /// Returns true only when the exact runtime types match and both Number and Status agree,
        /// so an instance of a derived type never equals a plain Gpi.
        /// </summary>
        public bool Equals(Gpi other)
        {
            if (ReferenceEquals(other, null))
            {
                return false;
            }

            if (ReferenceEquals(other, this))
            {
                return true;
            }

            if (other.GetType() != GetType())
            {
                return false;
            }

            if (!m_number.Equals(other.m_number))
            {
                return false;
            }

            return m_status.Equals(other.m_status);
        }

        /// <summary>
        /// Mixes Status into the hash so that it stays consistent with Equals, which also compares
        /// Status.
        /// </summary>
        public override int GetHashCode()
        {
            return m_status.GetHashCode() ^ m_number;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as Gpi);
        }

        /// <summary>
        /// Null-tolerant ordering used by the relational operators: the same instance or two nulls
        /// give 0, a null left side gives -1, and a null right side reaches CompareTo, which
        /// returns 1.
        /// </summary>
        public static int Compare(Gpi left, Gpi right)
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
        /// Uses value equality through Equals, so two distinct Gpi objects with the same number and
        /// state are ==; null equals only null.
        /// </summary>
        public static bool operator ==(Gpi left, Gpi right)
        {
            if (ReferenceEquals(left, null))
            {
                return ReferenceEquals(right, null);
            }

            return left.Equals(right);
        }

        public static bool operator !=(Gpi left, Gpi right)
        {
            return !(left == right);
        }

        /// <summary>
        /// The relational operators follow pin-number order only, so a &lt;= b and a &gt;= b can
        /// both be true while a != b, when the states differ.
        /// </summary>
        public static bool operator <(Gpi left, Gpi right)
        {
            return (Compare(left, right) < 0);
        }

        public static bool operator >(Gpi left, Gpi right)
        {
            return (Compare(left, right) > 0);
        }

        public static bool operator <=(Gpi left, Gpi right)
        {
            return (Compare(left, right) <= 0);
        }

        public static bool operator >=(Gpi left, Gpi right)
        {
            return (Compare(left, right) >= 0);
        }

        #endregion Compare Methods

        /// <summary>
        /// Produces text such as [3:RisingEdge]; the enum prints by name.
        /// </summary>
        public override string ToString()
        {
            return "[" + m_number + ":" + m_status + "]";
        }

        /// <summary>
        /// Unknown is 0, so it is the state of a Gpi built by the parameterless constructor and the
        /// value GetGpiState reports for an absent pin.
        /// </summary>
        public enum State
        {
            Unknown = 0,
            RisingEdge = 1,
            FallingEdge = 2,
        }
    }

    [DataContract]
    [ProtoContract]
    public class GpiCollection : IInputActionData, IComparable
    {
        /// <summary>
        /// Stays sorted by Number, with one entry per number as long as changes go through AddGpi;
        /// the list constructor sorts but keeps any duplicate numbers already in the list.
        /// </summary>
        [DataMember]
        [ProtoMember(1)]
        private List<Gpi> m_gpiList;

        public GpiCollection()
        {
            m_gpiList = new List<Gpi>();
        }

        public GpiCollection(Gpi gpi)
            : this()
        {
            AddGpi(gpi);
        }

        /// <summary>
        /// Keeps the caller's list itself and sorts it in place, so the caller sees the new order,
        /// and changes the caller makes later bypass AddGpi's one-per-pin rule. A null list throws
        /// at Sort.
        /// </summary>
        public GpiCollection(List<Gpi> gpiList)
        {
            m_gpiList = gpiList;
            m_gpiList.Sort();
        }

        /// <summary>
        /// Replaces any existing reading for the same pin, then re-sorts; for example, adding
        /// [2:FallingEdge] to [[1:RisingEdge][2:RisingEdge]] leaves
        /// [[1:RisingEdge][2:FallingEdge]].
        /// </summary>
        public void AddGpi(Gpi gpi)
        {
            m_gpiList.RemoveAll(p => p.Number == gpi.Number);
            m_gpiList.Add(gpi);
            m_gpiList.Sort();
        }

        /// <summary>
        /// Returns a read-only wrapper over the live list, so later AddGpi calls show through it.
        /// </summary>
        public ReadOnlyCollection<Gpi> GpiList
        {
            get
            {
                return m_gpiList.AsReadOnly();
            }
        }

        /// <summary>
        /// Returns State.Unknown when no entry has that pin number, so a missing pin and a pin
        /// stored as Unknown look the same to callers.
        /// </summary>
        public Gpi.State GetGpiState(int gpiNum)
        {
            var gpi = m_gpiList.Find(p => p.Number == gpiNum);
            return (gpi != null) ? gpi.Status : Gpi.State.Unknown;
        }

        public IEnumerable<int> Numbers
        {
            get { return m_gpiList.Select(g => g.Number); }
        }

        /// <summary>
        /// Orders first by count, so a shorter collection sorts before a longer one. With equal
        /// counts it compares element by element by pin number and returns the first non-zero
        /// result. Because both lists are sorted, the lowest pins are paired first: [1,4] against
        /// [1,5] gives 0, then 4 - 5 = -1. States are never compared, and two empty collections
        /// compare as 0.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (null == obj)
            {
                return 1;
            }

            var gpioCollection = obj as GpiCollection;
            if (ReferenceEquals(gpioCollection, null))
            {
                throw new ArgumentException("Argument not of type GpioCollection", "obj");
            }

            if (ReferenceEquals(this, gpioCollection))
            {
                return 0;
            }

            if (null == GpiList)
            {
                return -1;
            }

            var diff = GpiList.Count - gpioCollection.GpiList.Count;
            if (0 != diff)
            {
                return diff;
            }

            for (var i = 0; i < GpiList.Count; i++)
            {
                diff = GpiList[i].CompareTo(gpioCollection.GpiList[i]);
                if (0 != diff)
                {
                    break;
                }
            }
            
            return diff;
        }

        /// <summary>
        /// Folds in each element's pin number only, matching CompareTo, which ignores Status.
        /// </summary>
        public override int GetHashCode()
        {
            var hashCode = GpiList.Count.GetHashCode();
            foreach (var item in GpiList)
            {
                hashCode = hashCode ^ item.Number;
            }

            return hashCode;
        }

        public static int Compare(GpiCollection left, GpiCollection right)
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
        /// Two collections are equal when CompareTo returns 0: the same count and the same pin
        /// numbers in order, whatever their states.
        /// </summary>
        public override bool Equals(object obj)
        {
            var check = obj as GpiCollection;
            if (ReferenceEquals(check, null))
            {
                return false;
            }

            return 0 == CompareTo(check);
        }

        public bool Equals(GpiCollection other)
        {
            return 0 == Compare(this, other);
        }

        public static bool operator ==(GpiCollection left, GpiCollection right)
        {
            if (ReferenceEquals(left, null))
            {
                return ReferenceEquals(right, null);
            }
            return left.Equals(right);
        }

        public static bool operator !=(GpiCollection left, GpiCollection right)
        {
            return !(left == right);
        }

        public static bool operator <(GpiCollection left, GpiCollection right)
        {
            return (Compare(left, right) < 0);
        }

        public static bool operator >(GpiCollection left, GpiCollection right)
        {
            return (Compare(left, right) > 0);
        }

        public static bool operator <=(GpiCollection left, GpiCollection right)
        {
            return (Compare(left, right) <= 0);
        }

        public static bool operator >=(GpiCollection left, GpiCollection right)
        {
            return (Compare(left, right) >= 0);
        }

        /// <summary>
        /// Goes through ReadOnlyCollection.Contains, which uses Gpi.Equals, so a match needs the
        /// same pin and the same state; [2:RisingEdge] does not match [2:FallingEdge]. Returns
        /// false when this collection is empty, and a null argument throws once this collection has
        /// an entry.
        /// </summary>
        public bool ContainsAnyOfThese(GpiCollection gpiCollection)
        {
            foreach (var gpi in m_gpiList)
            {
                if (gpiCollection.GpiList.Contains(gpi))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Prefixes the full type name from object.ToString, giving text such as
        /// PRIRORA.NetworkTypes.GpioLib.GpiCollection[[1:RisingEdge][3:FallingEdge]].
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder("[");
            foreach (var g in m_gpiList)
            {
                sb.AppendFormat(CultureInfo.InvariantCulture, "{0}", g);
            }
            sb.Append("]");

            return base.ToString() + sb;
        }

        /// <summary>
        /// DataContractSerializer creates objects without running a constructor, so the list stays
        /// null if the incoming data held none; this hook restores an empty list so the other
        /// members can use it.
        /// </summary>
        [OnDeserialized]
        private void OnDeseriaised(StreamingContext context)
        {
            if (m_gpiList == null)
            {
                m_gpiList = new List<Gpi>();
            }
        }
    }
}
