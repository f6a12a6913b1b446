/*
 * Defines event arguments that carry a list of path identifiers, and a subtype that adds whether
 * the list replaces, extends or shrinks an existing one. The base copies the incoming sequence
 * into its own list at construction. The ProtoInclude on the base lets protobuf-net rebuild the
 * subtype from a base-typed message.
 */
namespace PRIRORA.NetworkTypes
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.Serialization;

    using ProtoBuf;

    using PRIRORA.UtilsLib;

    [ProtoContract]
    [DataContract]
    public class ActionPathListValueEventArgs : PathListValueEventArgs
    {
       
        /// <summary>
        /// Members take the implicit numbers 0, 1 and 2, and protobuf-net sends the number, so
        /// reordering them changes what received messages mean. Replace, being 0, is also the
        /// enum's default value.
        /// </summary>
        public enum ValueAction
        {
            Replace,
            Add,
            Remove
        }

        [ProtoMember(1)]
        [DataMember]
        private readonly ValueAction m_pathAction;

        #region constructor/destructor

        public ActionPathListValueEventArgs(ValueAction pathAction, IEnumerable<PathId> pathIds)
            : base(pathIds)
        {
            this.m_pathAction = pathAction;
        }

        public ActionPathListValueEventArgs()
            : this(ValueAction.Replace, Enumerable.Empty<PathId>()) { }

        #endregion

        public ValueAction PathAction { get { return m_pathAction; } }

        #region Object Overrides

        public override string ToString()
        {
            return base.ToString() + " " + m_pathAction.ToString();
        }

        #endregion
    }

    /// <summary>
    /// Tag 100 identifies the subtype in the protobuf stream and must stay distinct from the base's
    /// own member tag 1.
    /// </summary>
    [DataContract]
    [ProtoInclude(100, typeof(ActionPathListValueEventArgs))]
    [ProtoContract]
    public class PathListValueEventArgs : ValueEventArgs
    {
        [ProtoContract]
        [DataContract]
        public struct PathId
        {
            [ProtoMember(1)]
            [DataMember]
            private readonly AssignerRegularity m_regularity;

            [ProtoMember(2)]
            [DataMember]
            private readonly int m_regular;

            #region constructor/destructor

            public PathId(AssignerRegularity regularity, int regular)
            {
                this.m_regularity = regularity;
                this.m_regular = regular;
            }

            #endregion

            public AssignerRegularity Regularity { get { return m_regularity; } }

            public int Regular { get { return m_regular; } }
        }

        [ProtoMember(1)]
        [DataMember]
        private readonly List<PathId> m_pathIds;

        #region constructor/destructor

        public PathListValueEventArgs(IEnumerable<PathId> pathIds)
        {
            // ToList copies the sequence, so later changes to the caller's source do not show
            // here; a null argument throws.
            this.m_pathIds = pathIds.ToList();
        }

        public PathListValueEventArgs()
            : this(Enumerable.Empty<PathId>()) { }

        #endregion

        /// <summary>
        /// Returns the stored list itself, so callers that add or remove items change this
        /// instance.
        /// </summary>
        public List<PathId> PathIds { get { return m_pathIds; } }

        #region Object Overrides

        public override string ToString()
        {
            return base.ToString() + " " + m_pathIds.AsString(abbreviate: false);
        }

        #endregion
    }
}
