using ProtoBuf;
using PRIRORA.ProjectLib.Interfaces;
using System;
using System.Runtime.Serialization;

namespace PRIRORA.AudioServer.CueAutomation
{
    /// <summary>
    /// Used to generate Cue numbers for automatic operation. 
    /// </summary>
    [DataContract, ProtoContract]
    public sealed class CueNumber : IComparable<CueNumber>, IEquatable<CueNumber>
    {
        [DataMember, ProtoMember(1)]
        private double m_cueNumber;

        public CueNumber()
        {
            m_cueNumber = 1;
        }

        public CueNumber(int num)
        {
            m_cueNumber = num;
        }

        /// <summary>
        /// Picks a number that sorts between the two neighbours; a null neighbour means "no cue on
        /// that side". Both null gives 1; only previous given gives its whole part plus one, so 2.5
        /// followed by nothing gives 3.
        /// </summary>
        public CueNumber(CueNumber previousCueNumber, CueNumber nextCueNumber)
        {
            // A missing side is treated as zero so the halving rule still applies, e.g. no
            // previous and next 1 gives 0.5.
            var before = previousCueNumber ?? new CueNumber(0);
            var after = nextCueNumber ?? new CueNumber(0);

            if (previousCueNumber == null)
            {
                m_cueNumber = nextCueNumber == null ? 1.0 : GetNextNumber(before, after);
            }
            else if (nextCueNumber == null)
            {
                // The fraction is dropped before adding one, so 4.75 at the end of the list gives
                // 5, not 5.75.
                m_cueNumber = previousCueNumber.ToInt() + 1;
            }
            else
            {
                m_cueNumber = GetNextNumber(previousCueNumber, nextCueNumber);
            }
        }

        public CueNumber(string cueNumber)
        {
            // Parsing follows the current culture's decimal separator and throws on null-safe
            // empty or non-numeric text.
            m_cueNumber = Convert.ToDouble(cueNumber);
        }

        /// <summary>
        /// Calculates the next number in a sequence, given the two numbers on either side.
        /// </summary>
        private double GetNextNumber(CueNumber before, CueNumber after)
        {
            // Truncation toward zero, so for negative numbers -0.5 becomes 0.
            int intA = before.ToInt();
            int intB = after.ToInt();

            // Halve the gap when both sides share a whole part (3.5 and 3.75 give 3.625) or when
            // next is the very next whole number (3 and 4 give 3.5); otherwise the next whole
            // number fits, e.g. 3 and 5 give 4, 3 and 4.5 give 4.
            if (intA == intB || ((intA + 1) == intB && after.NoDecimalPart() == true))
            {
                // Repeated halving between the same pair eventually runs out of double precision,
                // after which the result equals one of the neighbours.
                return before.ToDouble() + (after.ToDouble() - before.ToDouble()) / 2.0;
            }

            return intA + 1;
        }


        public override string ToString()
        {
            // At most two decimals are shown, so 3.625 prints as "3.63" and two distinct cue
            // numbers can print alike.
            return m_cueNumber.ToString("0.##");
        }

        private double ToDouble()
        {
            return m_cueNumber;
        }

        private int ToInt()
        {
            return (int)m_cueNumber;
        }

        private bool NoDecimalPart()
        {
            return (m_cueNumber - (int)m_cueNumber) == 0.0;
        }

        #region Comparison of Cue Numbers: <, >, <=, >=, ==

        /// <summary>
        /// This implementation compares two instances of <see cref="CueNumber"/> and returns an integer 
        /// that indicates whether the position of this instance in the sort order is before, after, or 
        /// the same as the other instance.
        /// </summary>
        public int CompareTo(object obj)
        {
            return CompareTo(obj as CueNumber);
        }

        /// <summary>
        /// This implementation compares two instances of <see cref="CueNumber"/> and returns an integer 
        /// that indicates whether the position of this instance in the sort order is before, after, or 
        /// the same as the other instance.
        /// </summary>
        /// <returns>less than 0 - this instance precedes the other in the sort order. 0 	This instance occurs in the same position in the sort order as the other. greater than 0 	This instance follows the other in the sort order.</returns>
        public int CompareTo(CueNumber other)
        {
            // A null other sorts first, so any cue follows a missing one.
            if (other == null) return 1;

            return m_cueNumber.CompareTo(other.m_cueNumber);
        }

        private static int Compare(CueNumber left, CueNumber right)
        {
            if (ReferenceEquals(left, right)) return 0;
            // A null left sorts before everything; two nulls compare equal via the reference check
            // above.
            if (ReferenceEquals(left, null)) return -1;

            return left.CompareTo(right);
        }

        public static bool operator <(CueNumber left, CueNumber right)
        {
            return Compare(left, right) < 0;
        }

        public static bool operator >(CueNumber left, CueNumber right)
        {
            return Compare(left, right) > 0;
        }

        public static bool operator <=(CueNumber left, CueNumber right)
        {
            return Compare(left, right) <= 0;
        }

        public static bool operator >=(CueNumber left, CueNumber right)
        {
            return Compare(left, right) >= 0;
        }

        public static bool operator ==(CueNumber one, CueNumber two)
        {
            return Equals(one, two);
        }

        public static bool operator !=(CueNumber one, CueNumber two)
        {
            return !Equals(one, two);
        }

        public bool Equals(CueNumber other)
        {
            if (ReferenceEquals(this, other)) return true;
            if (ReferenceEquals(other, null)) return false;
            // Exact type match is required, though the class is sealed so this only rules out
            // nulls already handled.
            if (other.GetType() != this.GetType()) return false;

            // Exact double equality: 3.5 computed by halving and 3.5 parsed from text are equal,
            // but values differing in the last bit are not.
            return m_cueNumber.Equals(other.m_cueNumber);
        }

        public override bool Equals(object obj)
        {
            return this.Equals(obj as CueNumber);
        }

        public override int GetHashCode()
        {
            return m_cueNumber.GetHashCode();
        }

        #endregion
    }

}
