/*
 * Defines a two-state pin value (Gpio) and a sorted collection of such values that can serve as
 * both input-action and output-action data. A Gpio's equality, hash and ordering all rest on its
 * pin number alone, so two values for the same pin with different states count as equal.
 * GpioCollection keeps one entry per pin through AddGpio and sorts through Gpio.CompareTo. It
 * builds its comparison, equality and hash from the count and the pin numbers. Both types are
 * tagged for DataContract and protobuf-net serialization.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;

using ProtoBuf;

using PRIRORA.NetworkTypes.InputActionLib;
using PRIRORA.NetworkTypes.OutputActionLib;
using PRIRORA.UtilsLib;

namespace PRIRORA.NetworkTypes.GpioLib
{
    [DataContract]
    [ProtoContract]
    public class Gpio : IComparable
    {
        /// <summary>
        /// The field is readonly, so a Gpio never changes after it is built; to replace a pin's
        /// state, build a new Gpio and add it.
        /// </summary>
        [DataMember]
        [ProtoMember(1)]
        private readonly int m_number;

        [DataMember]
        [ProtoMember(2)]
        private readonly State m_status;

        public Gpio(int number, State status)
        {
            this.m_number = number;
            this.m_status = status;
        }

        /// <summary>
        /// Public parameterless constructor; it yields pin 0 with State.NotSet, which is the enum's
        /// zero value, not Unknown.
        /// </summary>
        public Gpio()
        { }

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
        /// Orders by pin number only; for example, pin 2 against pin 5 returns -3. A null argument
        /// returns 1, and an argument that is not a Gpio throws ArgumentException.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (null == obj)
            {
                return 1;
            }

            var gpio = obj as Gpio;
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
        /// Hashes the number only, which matches Equals, since Equals also ignores Status.
        /// </summary>
        public override int GetHashCode()
        {
            return m_number.GetHashCode();
        }

        /// <summary>
        /// Null-tolerant: the same reference or two nulls give 0, a null left side gives -1, and a
        /// null right side gives 1 through CompareTo.
        /// </summary>
        public static int Compare(Gpio left, Gpio right)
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
        /// Equality means CompareTo returns 0, so [4:Set] equals [4:NotSet]; a null or non-Gpio
        /// argument returns false instead of the exception CompareTo would throw.
        /// </summary>
        public override bool Equals(object obj)
        {
            var check = obj as Gpio;
            if (ReferenceEquals(check, null))
            {
                return false;
            }

            return 0 == CompareTo(check);
        }

        /// <summary>
        /// A null argument reaches Compare, where CompareTo returns 1, so the result is false.
        /// </summary>
        public bool Equals(Gpio other)
        {
            return 0 == Compare(this, other);
        }

        /// <summary>
        /// Null equals only null; otherwise the pin-number equality applies.
        /// </summary>
        public static bool operator ==(Gpio left, Gpio right)
        {
            if (ReferenceEquals(left, null))
            {
                return ReferenceEquals(right, null);
            }
            return left.Equals(right);
        }

        public static bool operator !=(Gpio left, Gpio right)
        {
            return !(left == right);
        }

        public static bool operator <(Gpio left, Gpio right)
        {
            return (Compare(left, right) < 0);
        }

        public static bool operator >(Gpio left, Gpio right)
        {
            return (Compare(left, right) > 0);
        }

        public static bool operator <=(Gpio left, Gpio right)
        {
            return (Compare(left, right) <= 0);
        }

        public static bool operator >=(Gpio left, Gpio right)
        {
            return (Compare(left, right) >= 0);
        }

        #endregion Compare Methods

        public override string ToString()
        {
            return "[" + m_number + ":" + m_status + "]";
        }

        /// <summary>
        /// NotSet is 0 and therefore the default; Unknown (2) is what GetGpioState returns for an
        /// absent pin.
        /// </summary>
        public enum State
        {
            NotSet = 0,
            Set = 1,
            Unknown = 2
        }
    }

    [DataContract]
    [ProtoContract]
    public class GpioCollection : IInputActionData, IComparable, IOutputActionData
    {
        /// <summary>
        /// Stays sorted by Number, with one entry per pin when filled through AddGpio. The field is
        /// readonly, so the list is never replaced after construction, although its contents
        /// change.
        /// </summary>
        [DataMember]
        [ProtoMember(1)]
        private readonly List<Gpio> m_gpioList;

        public GpioCollection()
        {
            m_gpioList = new List<Gpio>();
        }

        public GpioCollection(Gpio gpio)
            : this()
        {
            AddGpio(gpio);
        }

        /// <summary>
        /// Keeps the caller's list itself and sorts it in place; duplicate pins already in it end
        /// up side by side.
        /// </summary>
        public GpioCollection(List<Gpio> gpioList)
        {
            PriroraAssert.Assert(gpioList != null);
            m_gpioList = gpioList;
            m_gpioList.Sort();
        }


        public IEnumerable<int> Numbers { get { return m_gpioList.Select(g => g.Number); } }


        /// <summary>
        /// Drops any entry with the same pin before adding, then re-sorts, so adding [3:Set] to a
        /// list holding [3:NotSet] replaces that entry.
        /// </summary>
        public void AddGpio(Gpio gpio)
        {
            PriroraAssert.Assert(gpio != null);
            m_gpioList.RemoveAll(p => p.Number == gpio.Number);
            m_gpioList.Add(gpio);
            m_gpioList.Sort();
        }

        /// <summary>
        /// Returns a live read-only view, so later AddGpio calls show through it.
        /// </summary>
        public ReadOnlyCollection<Gpio> GpioList
        {
            get
            {
                return m_gpioList.AsReadOnly();
            }
        }

        /// <summary>
        /// Missing pins report State.Unknown; for example, for [[1:Set]], pin 1 gives Set and pin 2
        /// gives Unknown.
        /// </summary>
        public Gpio.State GetGpioState(int gpioNum)
        {
            var gpio = m_gpioList.Find(p => p.Number == gpioNum);
            return (gpio != null) ? gpio.Status : Gpio.State.Unknown;
        }

        /// <summary>
        /// Shorter collections sort first. Equal counts are compared position by position on pin
        /// number, and the first difference decides. Since both lists are sorted, [[1:Set][4:Set]]
        /// against [[1:NotSet][4:NotSet]] returns 0, because states play no part.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (null == obj)
            {
                return 1;
            }

            var gpioCollection = obj as GpioCollection;
            if (ReferenceEquals(gpioCollection, null))
            {
                throw new ArgumentException("Argument not of type GpioCollection", "obj");
            }

            if (ReferenceEquals(this, gpioCollection))
            {
                return 0;
            }

            if (null == GpioList)
            {
                return -1;
            }

            var diff = GpioList.Count - gpioCollection.GpioList.Count;
            if (0 != diff)
            {
                return diff;
            }

            for (var i = 0; i < GpioList.Count; i++)
            {
                diff = GpioList[i].CompareTo(gpioCollection.GpioList[i]);
                if (0 != diff)
                {
                    break;
                }
            }
            
            return diff;
        }

        /// <summary>
        /// XORs the count with each item's number-based hash, so collections that CompareTo treats
        /// as equal get the same hash; the order of the items does not change the result.
        /// </summary>
        public override int GetHashCode()
        {
            var hashCode = GpioList.Count.GetHashCode();
            foreach (var item in GpioList)
            {
                hashCode = hashCode ^ item.GetHashCode();
            }

            return hashCode;
        }

        public static int Compare(GpioCollection left, GpioCollection right)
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
        /// Two collections with the same count and pin numbers are equal, whatever their states.
        /// </summary>
        public override bool Equals(object obj)
        {
            var check = obj as GpioCollection;
            if (ReferenceEquals(check, null))
            {
                return false;
            }

            return 0 == CompareTo(check);
        }

        public bool Equals(GpioCollection other)
        {
            return 0 == Compare(this, other);
        }

        public static bool operator ==(GpioCollection left, GpioCollection right)
        {
            if (ReferenceEquals(left, null))
            {
                return ReferenceEquals(right, null);
            }
            return left.Equals(right);
        }

        public static bool operator !=(GpioCollection left, GpioCollection right)
        {
            return !(left == right);
        }

        public static bool operator <(GpioCollection left, GpioCollection right)
        {
            return (Compare(left, right) < 0);
        }

        public static bool operator >(GpioCollection left, GpioCollection right)
        {
            return (Compare(left, right) > 0);
        }

        public static bool operator <=(GpioCollection left, GpioCollection right)
        {
            return (Compare(left, right) <= 0);
        }

        public static bool operator >=(GpioCollection left, GpioCollection right)
        {
            return (Compare(left, right) >= 0);
        }

        /// <summary>
        /// Produces text such as [[1:Set][2:NotSet]], with no type-name prefix, unlike the Gpi and
        /// Gpo collections.
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder("[");
            foreach (var g in m_gpioList)
            {
                sb.Append(g);
            }
            sb.Append("]");

            return sb.ToString();
        }
    }
}
