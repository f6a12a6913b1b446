/*
 * Defines the serializable data exchanged for routing requests: the request kinds, a tree of query
 * results describing addressed points and their routing state, a value-compared routing subject,
 * and the event arguments that carry them. RoutingQueryResult nodes form a tree through Nested and
 * are identified by AddressString, which Equals and GetHashCode compare. UpdateFrom merges a newer
 * tree into an existing one node by node and keeps the existing node objects. Clone on the event
 * arguments deep-copies the subject collection and the query results, so the copy can be changed
 * without affecting the source.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using PRIRORA.NetworkTypes.Routing;
using PRIRORA.UtilsLib;

namespace PRIRORA.NetworkTypes.RoutingAssignerArgs
{
    public enum RoutingRequest
    {
        Start = 0,
        Refresh,
        Remove,
        Route,
        Stop,
    }

    public enum GroupingMode
    {
        Physical = 0,
        Logical
    }
    
    [DataContract]
    public class RoutingQueryResult : IDeepCloneable, IEnumerable<RoutingQueryResult>
    {
        /// <summary>
        /// Backing list for Nested. Null means no children, and the enumerator, HasAnyNested and
        /// Contains all treat it as empty.
        /// </summary>
        private List<RoutingQueryResult> m_nested;

        #region Clone
        public object DeepClone()
        {
            // MemberwiseClone copies the reference to the nested list too, so the list is then
            // rebuilt from deep clones of the children and the clone doesn't share it.
            var clone = (RoutingQueryResult)MemberwiseClone();

            if (Nested != null)
            {
                clone.Nested = Nested.DeepClones().ToList();
            }

            return clone;
        }
        #endregion
        
        public RoutingQueryResult()
        {
        }

        #region Trace filters
        /// <summary>
        /// The properties of a result whose changes the diagnostics trace, as flags.
        /// </summary>
        [Flags]
        public enum DebugProperties
        {
            /// <summary>
            /// The values combine by bitwise OR; for example, IsOnline | IsHidden is 1 + 16 = 17.
            /// </summary>
            None = 0,
            IsOnline = 1,
            SubjectIsRoutable = 2,
            SubjectIsRouted = 4,
            AnyIsRouted = 8,
            IsHidden = 16,
            IsCollapsible = 32
        }

        /// <summary>
        /// Guards AddressesToTrace and DebugPropertyFlags, which the diagnostics commands read and change.
        /// </summary>
        public static readonly object FilterDataLock = new object();

        /// <summary>
        /// The addresses (SolraLor's Address, a part above this one) whose results are traced.
        /// </summary>
        public static readonly List<object> AddressesToTrace = new List<object>();

        /// <summary>
        /// The properties whose changes are traced.
        /// </summary>
        public static DebugProperties DebugPropertyFlags = DebugProperties.None;
        #endregion

        [DataMember]
        public string DisplayName { get; set; }

        [DataMember]
        public string Label { get; set; }

        [DataMember]
        public string FormatName { get; set; }

        [DataMember]
        public string AddressString { get; set; }

        [DataMember]
        public IoStyle IoStyle { get; set; }

        [DataMember]
        public bool IsOnline { get; set; }

        [DataMember]
        public bool SubjectIsRoutable { get; set; }

        [DataMember]
        public bool SubjectIsRouted { get; set; }

        [DataMember]
        public bool AnyIsRouted { get; set; }

        [DataMember]
        public bool IsHidden { get; set; }

        [DataMember]
        public List<RoutingQueryResult> Nested
        {
            get { return m_nested; }
            set
            {
                // The check rejects the node itself and anything whose descendants contain this
                // node. Contains goes through List.Contains, which calls the address-based Equals,
                // so a grandchild or deeper node with this node's AddressString is also rejected.
                // A direct item that shares the address but is a different object is not rejected.
                if (value != null && value.Any(item => ReferenceEquals(item, this) || item.Contains(this)))
                {
                    throw new ArgumentException("Circular reference detected", "value");    
                }

                m_nested = value;
            }
        }

        [DataMember]
        public PRIRORA.NetworkTypes.IODevice.Arrangement Arrangement { get; set; }

        [DataMember]
        public bool IsCollapsible { get; set; }

        public bool IsHost()
        {
            // A host is a result whose address has no dot: "3" is a host and "3.1" is not.
            // AddressString must be set.
            return !AddressString.Contains(".");
        }

        public bool HasAnyNested
        {
            get
            {
                var nested = Nested;
                return nested != null && nested.Count > 0;
            }
        }

        public bool Contains(RoutingQueryResult queryResult)
        {
            var nested = Nested;
            // Searches depth-first through all descendants, comparing by AddressString, so a
            // different object with the same address counts as found.
            return nested != null && (nested.Contains(queryResult) || nested.Any(n => n.Contains(queryResult)));
        }

        public void UpdateFrom(RoutingQueryResult other)
        {
            // Copies the state and display fields and then merges the children. Label,
            // AddressString, IoStyle and Arrangement stay as they were, so the node keeps its
            // address. The other result must not be null.
            DisplayName = other.DisplayName;
            FormatName = other.FormatName;
            IsOnline = other.IsOnline;
            SubjectIsRoutable = other.SubjectIsRoutable;
            SubjectIsRouted = other.SubjectIsRouted;
            AnyIsRouted = other.AnyIsRouted;
            IsCollapsible = other.IsCollapsible;
            IsHidden = other.IsHidden;
            UpdateNested(other.Nested);
        }

        void UpdateNested(IEnumerable<RoutingQueryResult> queryResults)
        {
            // Creating the empty list through the Nested setter passes the circular check, because
            // an empty list contains nothing.
            var nested = Nested ?? (Nested = new List<RoutingQueryResult>());
            var results = queryResults == null ? new RoutingQueryResult[0] : queryResults.ToArray();
            nested.RemoveOrphans(results);
            var adoptees = nested.AddAdoptees(results);
            // Children that were kept rather than newly added are matched to the incoming results
            // by AddressString and updated recursively. Except also compares with the
            // address-based Equals, and the loop runs over a snapshot of the list.
            foreach (var persistent in nested.Except(adoptees).ToArray())
            {
                var node = results.FirstOrDefault(rd => rd.AddressString.Equals(persistent.AddressString));
                persistent.UpdateFrom(node);
            }
        }

        public void ResetRoutability()
        {
            // Clears only the three routing flags; IsOnline, IsHidden, IsCollapsible and the
            // nested results are untouched.
            AnyIsRouted = false;
            SubjectIsRouted = false;
            SubjectIsRoutable = false;
        }

        /// <summary> Collapses the passed node recursively down to the last with at most one child. </summary>
        /// <returns> A sequence of audio devices starting from a provided one and recursively going conservatively down to the leaf node with at most one child </returns>
        public static IEnumerable<RoutingQueryResult> Collapse(RoutingQueryResult queryResult)
        {
            // For example, if A has one collapsible child B and B has one collapsible child C,
            // which has two children, the sequence is A, B, C. If B were not collapsible, the
            // sequence would be only A.
            yield return queryResult; // first one is always present
            var nested = queryResult.Nested;
            if (nested != null && nested.Count == 1 && nested[0].IsCollapsible)
            {
                foreach (var node in Collapse(nested[0]))
                {
                    yield return node;
                }
            }
        }

        public override string ToString()
        {
            var address = AddressString;
            var nested = Nested;
            return string.Format("{0} at {1} [nested: {2}]", DisplayName, address ?? "{no address}", nested != null ? nested.Count : 0);
        }

        public override bool Equals(object obj)
        {
            // Results are equal when they have the same runtime type and the same AddressString,
            // so two results with null addresses compare equal.
            if (ReferenceEquals(obj, null) || obj.GetType() != GetType())
            {
                return false;
            }
            if (ReferenceEquals(obj, this))
            {
                return true;
            }

            return ((RoutingQueryResult)obj).AddressString == AddressString;
        }

        public override int GetHashCode()
        {
            var address = AddressString;
            // Hashes the same address that Equals compares, which keeps hashing consistent with
            // equality.
            return address == null ? 0 : address.GetHashCode();
        }

        public IEnumerator<RoutingQueryResult> GetEnumerator()
        {
            // Enumerating a result yields only its direct children, or nothing when Nested is
            // null.
            return m_nested == null ? Enumerable.Empty<RoutingQueryResult>().GetEnumerator() : m_nested.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    [DataContract]
    public class RoutingSubject : Subject, IEquatable<RoutingSubject>
    {
        /// <summary>
        /// This constructor leaves Index at 0.
        /// </summary>
        public RoutingSubject(AssignerRegularity regularity, int displayNumber, RoutingPoint routingPoint, IoStyle ioStyle)
        {
            Regularity = regularity;
            DisplayNumber = displayNumber;
            RoutingPoint = routingPoint;
            IOStyle = ioStyle;
        }

        /// <summary>
        /// Takes the routing point and the IO style from the given IoRoutingPoint.
        /// </summary>
        public RoutingSubject(AssignerRegularity regularity, int displayNumber, int index, IoRoutingPoint ioRoutingPoint)
        {
            Regularity = regularity;
            DisplayNumber = displayNumber;
            Index = index;
            RoutingPoint = ioRoutingPoint.RoutingPoint;
            IOStyle = ioRoutingPoint.IoStyle;
        }

        /// <summary>
        /// Sentinel for no subject: NotSet regularity, display number 0, Index 0, the Invalid
        /// routing point and IO style None.
        /// </summary>
        public static readonly RoutingSubject None = new RoutingSubject(AssignerRegularity.NotSet, 0, RoutingAssignerArgs.RoutingPoint.Invalid, IoStyle.None);
        
        [DataMember]
        public AssignerRegularity Regularity { get; private set; }

        [DataMember]
        public int DisplayNumber { get; private set; }

        [DataMember]
        public int Index { get; private set; }

        [DataMember]
        public RoutingPoint RoutingPoint { get; private set; }

        [DataMember]
        public IoStyle IOStyle { get; private set; }

        public override string ToString()
        {
            return string.Format("Subject: {0}.{1}.{2} \"{3}\" ({4})", Regularity, DisplayNumber, Index, RoutingPoint, IOStyle);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as RoutingSubject);
        }

        public override int GetHashCode()
        {
            // Folds in each property in turn by multiplying by the prime 397 and XOR-ing the next
            // value. These are the same five properties that Equals compares, so equal subjects
            // hash alike. In C#'s default unchecked context, the multiplication wraps on overflow.
            var hashCode = Regularity.GetHashCode();
            hashCode = (hashCode*397) ^ DisplayNumber;
            hashCode = (hashCode*397) ^ Index;
            hashCode = (hashCode*397) ^ RoutingPoint.GetHashCode();
            hashCode = (hashCode*397) ^ IOStyle.GetHashCode();
            return hashCode;
        }

        public bool Equals(RoutingSubject other)
        {
            if (ReferenceEquals(other, null))
            {
                return false;
            }
            if (ReferenceEquals(this, other))
            {
                return true;
            }
            return Regularity == other.Regularity && DisplayNumber == other.DisplayNumber && Index == other.Index && RoutingPoint == other.RoutingPoint && IOStyle == other.IOStyle;
        }

        public override object DeepClone()
        {
            return MemberwiseClone();
        }
    }

    [DataContract]
    public class RoutingValueEventArgs : ValueEventArgs
    {
        [DataMember]
        public RoutingRequest Request { get; set; }

        [DataMember]
        public Operations Operations { get; set; }

        [DataMember]
        public SubjectCollection Subjects { get; set; }

        [DataMember]
        public RoutingQueryResult[] QueryResults { get; set; }

        [DataMember]
        public string[] Addresses { get; set; }

        [DataMember]
        public GroupingMode GroupingMode { get; set; }

        [DataMember]
        public string[] Tags { get; set; }

        [DataMember]
        public int OperationId { get; set; }

        [DataMember]
        public bool RoutingSuccess { get; set; }

        #region Clone

        public override object Clone()
        {
            // Only Subjects and QueryResults are replaced with deep copies here, and only when
            // they are set. Addresses and Tags keep whatever base.Clone gives them.
            var clone = (RoutingValueEventArgs)base.Clone();
            var subjectCollection = Subjects;
            if (subjectCollection != null)
            {
                clone.Subjects = (SubjectCollection)subjectCollection.DeepClone();
            }
            var queryResults = QueryResults;
            if (queryResults != null)
            {
                clone.QueryResults = queryResults.DeepClones().ToArray();
            }

            return clone;
        }

        #endregion
    }
}
