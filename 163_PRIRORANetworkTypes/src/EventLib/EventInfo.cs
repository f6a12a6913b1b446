namespace PRIRORA.NetworkTypes.EventLib
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;
    using InputActionLib;
    using OutputActionLib;
    using ProtoBuf;

    /// <summary>
    ///     Class used to describe event information.
    /// </summary>
    [ProtoContract]
    [ProtoInclude(100, typeof(EventModuleInfo))]
    [KnownType(typeof(EventModuleInfo))]
    [DataContract]
    public class EventInfo : IInputActionData, IComparable, IOutputActionData
    {
        /// <summary>
        /// Tag 1 identifies this field on the wire, and subtypes travel under include tag 100;
        /// renumbering either breaks exchange with peers built on the old numbers.
        /// </summary>
        [DataMember]
        [ProtoMember(1)]
        private int m_eventUniqueId;

        /// <summary>
        ///     Creates an empty event info, used for serialization.
        /// </summary>
        protected EventInfo()
        {
        }

        /// <summary>
        ///     Creates an event info with the given unique event Id.
        /// </summary>
        /// <param name="eventUniqueId">Unique event Id</param>
        public EventInfo(int eventUniqueId)
        {
            m_eventUniqueId = eventUniqueId;
        }

        #region Properties

        /// <summary>
        ///     Gets the unique Id of the event.
        /// </summary>
        public int EventUniqueId
        {
            get { return m_eventUniqueId; }
        }
        
        #region Public Methods and Operators

        /// <summary>
        ///     Compares where multiple EventInfos exist.
        /// </summary>
        /// <param name="obj">The variable to compare against</param>
        /// <returns>Less than 0, a difference of value, or 0</returns>
        public int CompareTo(object obj)
        {
            // A null or non-EventInfo argument always sorts before this instance.
            if (obj == null) return 1;

            if (!(obj is EventInfo otherEvent)) return 1;

            // Only the sign matters to callers here: ids 7 and 3 give 4, so 7 orders after 3.
            return EventUniqueId - otherEvent.EventUniqueId;
        }

        #region Overrides

        /// <inheritdoc />
        public override int GetHashCode()
        {
            // Hashes the id alone, matching Equals, which compares only ids; an EventModuleInfo
            // and an EventInfo with the same id are equal and hash alike.
            return EventUniqueId.GetHashCode();
        }

        #endregion

        #region Private Methods

        private static int Compare(EventInfo left, EventInfo right)
        {
            // The same reference, including both null, is 0; a null left sorts first, and a null
            // right reaches CompareTo, which returns 1.
            if (ReferenceEquals(left, right)) return 0;

            if (left is null) return -1;

            return left.CompareTo(right);
        }

        #region Overrides

        /// <inheritdoc />
        public override bool Equals(object obj)
        {
            // Check for null values and type.
            if (!(obj is EventInfo otherObj))
                return false;

            // Equality is decided by the id only; no other state takes part.
            return CompareTo(otherObj) == 0;
        }

        /// <inheritdoc />
        public bool Equals(EventInfo other)
        {
            // A null other gives 1 through Compare, so this returns false rather than throwing.
            return Compare(this, other) == 0;
        }

        #endregion

        #region Operators

        /// <summary>
        ///     Checks if right is equal to left
        /// </summary>
        /// <param name="left">Left half of operator</param>
        /// <param name="right">Right half of operator</param>
        /// <returns>A bool, true if the same value.</returns>
        public static bool operator ==(EventInfo left, EventInfo right)
        {
            // The null check comes first so a null left never has Equals called on it; two nulls
            // are equal.
            if (ReferenceEquals(left, null)) return ReferenceEquals(right, null);
            return left.Equals(right);
        }

        /// <summary>
        ///     Checks if left is not equal to right.
        /// </summary>
        /// <param name="left">Left half of exclusion</param>
        /// <param name="right">Right half of exclusion.</param>
        /// <returns>A bool, true for different values.</returns>
        public static bool operator !=(EventInfo left, EventInfo right)
        {
            // Negating == keeps all null handling in one place.
            return !(left == right);
        }

        /// <summary>
        ///     Operator to check if left is smaller than right.
        /// </summary>
        /// <param name="left">Variable on left side</param>
        /// <param name="right">Variable on right side</param>
        /// <returns>A boolean, true if it is.</returns>
        public static bool operator <(EventInfo left, EventInfo right)
        {
            // Going through Compare lets null operands order before any instance without throwing.
            return Compare(left, right) < 0;
        }

        /// <summary>
        ///     Operator to check if left is greater than right.
        /// </summary>
        /// <param name="left">Variable on left side</param>
        /// <param name="right">Variable on right side</param>
        /// <returns>A boolean, true if it is.</returns>
        public static bool operator >(EventInfo left, EventInfo right)
        {
            return Compare(left, right) > 0;
        }

        /// <summary>
        ///     Operator to check if left is smaller than or equal to right.
        /// </summary>
        /// <param name="left">Variable on left side</param>
        /// <param name="right">Variable on right side</param>
        /// <returns>A boolean, true if it is.</returns>
        public static bool operator <=(EventInfo left, EventInfo right)
        {
            return Compare(left, right) <= 0;
        }

        /// <summary>
        ///     Operator to check if left is greater than or equal to right.
        /// </summary>
        /// <param name="left">Variable on left side</param>
        /// <param name="right">Variable on right side</param>
        /// <returns>A boolean, true if it is.</returns>
        public static bool operator >=(EventInfo left, EventInfo right)
        {
            return Compare(left, right) >= 0;
        }

        #endregion

        #region Iterator

        /// <summary>
        ///     Gets the numbers of the event; always the single number 1.
        /// </summary>
        public IEnumerable<int> Numbers
        {
            get
            {
                yield return 1;
            }
        }
        #endregion
        #endregion
        #endregion
        #endregion
    }
}
