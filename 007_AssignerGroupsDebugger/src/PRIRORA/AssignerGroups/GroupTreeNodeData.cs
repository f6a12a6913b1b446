/*
 * Defines the serializable node payloads for a tree of function and control groups that travels
 * over the group debug service. A GroupTreeNodeData carries only an integer Guid. Each subclass
 * adds the data for one kind of node, while child lists and detailed wrappers hold other nodes
 * typed as the base class. The KnownType list lets the data contract serializer rebuild the right
 * subclass from such base-typed members or parameters. Nodes sort by the name each subclass
 * returns from GetName, ignoring case.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.AssignerGroups
{
    // Known types
    [KnownType(typeof(GtContGroupSimpleNodeData))]
    [KnownType(typeof(GtContGroupsSimpleNodeData))]
    [KnownType(typeof(GtContSimpleNodeData))]
    [KnownType(typeof(GtFuncDetailedNodeData))]
    [KnownType(typeof(GtFuncGroupDetailedNodeData))]
    [KnownType(typeof(GtFuncGroupSimpleNodeData))]
    [KnownType(typeof(GtFuncGroupsSimpleNodeData))]
    [KnownType(typeof(GtFuncSimpleNodeData))]
    [KnownType(typeof(GtNodeChildData))]
    [KnownType(typeof(GtNodeDetailedData))]
    [KnownType(typeof(GtRootNodeData))]
    [DataContract]
    public class GroupTreeNodeData : IComparable<GroupTreeNodeData>
    {
        /// <summary>
        /// The Guid is fixed here, and nothing else in these classes assigns it; the data contract
        /// serializer can still fill the private setter when it rebuilds a node.
        /// </summary>
        public GroupTreeNodeData(int guid)
        {
            Guid = guid;
        }

        /// <summary>
        /// No uniqueness is enforced: GtNodeDetailedData reuses the Guid of the node it wraps, so
        /// two objects can carry the same value.
        /// </summary>
        [DataMember]
        public int Guid { get; private set; }

        /// <summary>
        /// Orders by GetName using an invariant-culture, case-insensitive comparison, so "alpha"
        /// and "Alpha" compare equal and both sort before "beta". Root, child-list and detailed
        /// wrapper nodes keep the empty base name, so they compare equal to one another and sort
        /// before any node with a non-empty name. A null other throws NullReferenceException at the
        /// GetName call.
        /// </summary>
        public int CompareTo(GroupTreeNodeData other)
        {
            string thisName = GetName();
            string otherName = other.GetName();
            return string.Compare(thisName, otherName, StringComparison.InvariantCultureIgnoreCase);
        }

        public override string ToString()
        {
            // GetType() formats as the full type name, for example
            // "PRIRORA.AssignerGroups.GtRootNodeData: Guid=7", and subclasses append their own
            // fields to this text.
            return string.Format("{0}: Guid={1}", GetType(), Guid);
        }

        /// <summary>
        /// Sort key for CompareTo; subclasses that carry a name override it.
        /// </summary>
        protected virtual string GetName()
        {
            return string.Empty;
        }
    }

    [DataContract]
    public class GtRootNodeData : GroupTreeNodeData
    {
        public GtRootNodeData(int guid, RootNodeType rootNodeType) : base(guid)
        {
            RootNodeType = rootNodeType;
        }

        [DataMember]
        public RootNodeType RootNodeType { get; private set; }

        public override string ToString()
        {
            return string.Format("{0}, RootNodeType={1}", base.ToString(), RootNodeType);
        }
    }

    [DataContract]
    public class GtNodeChildData : GroupTreeNodeData
    {
        /// <summary>
        /// ToList copies the sequence now, so later changes to the caller's collection don't reach
        /// this list; a null sequence throws ArgumentNullException. Elements keep their runtime
        /// subclasses and rely on the KnownType list to serialize as them.
        /// </summary>
        public GtNodeChildData(int guid, IEnumerable<GroupTreeNodeData> children) : base(guid)
        {
            Children = children.ToList();
        }

        [DataMember]
        public List<GroupTreeNodeData> Children { get; private set; }

        public override string ToString()
        {
            return string.Format("{0}, Num Children={1}", base.ToString(), Children.Count);
        }
    }

    [DataContract]
    public class GtNodeDetailedData : GroupTreeNodeData
    {
        /// <summary>
        /// Takes the wrapped node's Guid, so wrapper and wrapped node share one identity. A null
        /// groupTreeNodeData throws before the body runs, because its Guid is read for the base
        /// constructor call.
        /// </summary>
        public GtNodeDetailedData(RootNodeType rootNodeType, GroupTreeNodeData groupTreeNodeData) : base(groupTreeNodeData.Guid)
        {
            RootNodeType = rootNodeType;
            DetailedData = groupTreeNodeData;
        }

        [DataMember]
        public RootNodeType RootNodeType { get; private set; }

        [DataMember]
        public GroupTreeNodeData DetailedData { get; private set; }

        public override string ToString()
        {
            return string.Format("{0}, RootNodeType={1}", base.ToString(), RootNodeType);
        }
    }

    [DataContract]
    public class GtFuncGroupsSimpleNodeData : GroupTreeNodeData
    {
        /// <summary>
        /// The three sets are stored by reference, not copied, so a caller that changes them after
        /// construction changes what this node serializes.
        /// </summary>
        public GtFuncGroupsSimpleNodeData(int guid, string name, HashSet<AssignerRegularity> regularities, HashSet<int> regulars, HashSet<int> indices) : base(guid)
        {
            Name = name;
            Regularities = regularities;
            Regulars = regulars;
            Indices = indices;
        }

        [DataMember]
        public string Name { get; private set; }

        [DataMember]
        public HashSet<AssignerRegularity> Regularities { get; private set; }

        [DataMember]
        public HashSet<int> Regulars { get; private set; }

        [DataMember]
        public HashSet<int> Indices { get; private set; }

        public override string ToString()
        {
            return string.Format("{0}, Name={1}", base.ToString(), Name);
        }

        protected override string GetName()
        {
            return Name;
        }
    }

    [DataContract]
    public class GtFuncGroupSimpleNodeData : GroupTreeNodeData
    {
        /// <summary>
        /// Name is read from FunctionGroupId only in ToString and GetName, so a null id is accepted
        /// here and throws later, when the node is printed or sorted.
        /// </summary>
        public GtFuncGroupSimpleNodeData(int guid, FunctionGroupId functionGroupId) : base(guid)
        {
            FunctionGroupId = functionGroupId;
        }

        [DataMember]
        public FunctionGroupId FunctionGroupId { get; private set; }

        public override string ToString()
        {
            return string.Format("{0}, Name={1}", base.ToString(), FunctionGroupId.Name);
        }

        protected override string GetName()
        {
            return FunctionGroupId.Name;
        }
    }

    [DataContract]
    public class GtFuncGroupDetailedNodeData : GroupTreeNodeData
    {
        /// <summary>
        /// Snapshots the group when the node is built: its Id, the result of GetSwapPoints and the
        /// ids of its control groups, collected into a new list. Only ids and the swap-point
        /// dictionary are kept, so the node carries no FunctionGroup or ControlGroup objects. A
        /// null functionGroup throws NullReferenceException at the Id read.
        /// </summary>
        public GtFuncGroupDetailedNodeData(int guid, FunctionGroup functionGroup, string swapPointKey) : base(guid)
        {
            FunctionGroupId = functionGroup.Id;
            SwapPointKey = swapPointKey;
            SwapPoints = functionGroup.GetSwapPoints();
            ControlGroups = functionGroup.GetControlGroups().Select(cg => cg.Id).ToList();
        }

        [DataMember]
        public FunctionGroupId FunctionGroupId { get; private set; }

        [DataMember]
        public string SwapPointKey { get; private set; }

        [DataMember]
        public Dictionary<string, int> SwapPoints { get; private set; }

        [DataMember]
        public List<ControlGroupId> ControlGroups { get; private set; }

        public override string ToString()
        {
            return string.Format("{0}, Name={1}", base.ToString(), FunctionGroupId.Name);
        }

        protected override string GetName()
        {
            return FunctionGroupId.Name;
        }
    }

    [DataContract]
    public class GtFuncSimpleNodeData : GroupTreeNodeData
    {
        public GtFuncSimpleNodeData(int guid, NetworkFunctionId networkFunctionId) : base(guid)
        {
            NetworkFunctionId = networkFunctionId;
        }

        [DataMember]
        public NetworkFunctionId NetworkFunctionId { get; private set; }

        public override string ToString()
        {
            return string.Format("{0}, Name={1}", base.ToString(), NetworkFunctionId.Name);
        }

        protected override string GetName()
        {
            return NetworkFunctionId.Name;
        }
    }

    [DataContract]
    public class GtFuncDetailedNodeData : GroupTreeNodeData
    {
        public GtFuncDetailedNodeData(int guid, NetworkFunctionId networkFunctionId) : base(guid)
        {
            NetworkFunctionId = networkFunctionId;
            // Looks up the function through the static Assigner.TheAssigner, using the id's name,
            // regularity, regular and index. The cast throws InvalidCastException if that object
            // doesn't implement IAssignerInternals.
            AssignableFunction assignableFunction = ((IAssignerInternals)Assigner.TheAssigner).FindFunctionLocally(NetworkFunctionId.Name, NetworkFunctionId.Regularity, NetworkFunctionId.Regular, NetworkFunctionId.Index);

            // The lookup results are turned into strings, so the receiver needs none of the
            // assigner types. Null or empty assigned controls and a null last value each become
            // "None", and a failed lookup sets both fields to "Data Not Available".
            if (assignableFunction != null)
            {
                AssignedControls = assignableFunction.GetAssignedControlsString();

                if (string.IsNullOrEmpty(AssignedControls))
                {
                    AssignedControls = "None";
                }

                if (assignableFunction.LastDisplayedValue != null)
                {
                    LastDisplayedValue = assignableFunction.LastDisplayedValue.ToDisplayString();
                }
                else
                {
                    LastDisplayedValue = "None";
                }
            }
            else
            {
                AssignedControls = "Data Not Available";
                LastDisplayedValue = "Data Not Available";
            }
        }

        [DataMember]
        public NetworkFunctionId NetworkFunctionId { get; private set; }

        [DataMember]
        public string AssignedControls { get; private set; }

        [DataMember]
        public string LastDisplayedValue { get; private set; }

        public override string ToString()
        {
            return string.Format("{0}, Name={1}", base.ToString(), NetworkFunctionId.Name);
        }

        protected override string GetName()
        {
            return NetworkFunctionId.Name;
        }
    }

    [DataContract]
    public class GtContGroupsSimpleNodeData : GroupTreeNodeData
    {
        /// <summary>
        /// Same fields, construction and name ordering as GtFuncGroupsSimpleNodeData; the sets are
        /// likewise stored by reference.
        /// </summary>
        public GtContGroupsSimpleNodeData(int guid, string name, HashSet<AssignerRegularity> regularities, HashSet<int> regulars, HashSet<int> indices) : base(guid)
        {
            Name = name;
            Regularities = regularities;
            Regulars = regulars;
            Indices = indices;
        }

        [DataMember]
        public string Name { get; private set; }

        [DataMember]
        public HashSet<AssignerRegularity> Regularities { get; private set; }

        [DataMember]
        public HashSet<int> Regulars { get; private set; }

        [DataMember]
        public HashSet<int> Indices { get; private set; }

        public override string ToString()
        {
            return string.Format("{0}, Name={1}", base.ToString(), Name);
        }

        protected override string GetName()
        {
            return Name;
        }
    }

    [DataContract]
    public class GtContGroupSimpleNodeData : GroupTreeNodeData
    {
        public GtContGroupSimpleNodeData(int guid, ControlGroupId controlGroupId) : base(guid)
        {
            ControlGroupId = controlGroupId;
        }

        [DataMember]
        public ControlGroupId ControlGroupId { get; private set; }

        public override string ToString()
        {
            return string.Format("{0}, Name={1}", base.ToString(), ControlGroupId.Name);
        }

        protected override string GetName()
        {
            return ControlGroupId.Name;
        }
    }

    [DataContract]
    public class GtContSimpleNodeData : GroupTreeNodeData
    {
        /// <summary>
        /// Copies the five parts of the NetworkControlId into separate members instead of keeping
        /// the id itself, so only these values are serialized. A null networkControlId throws
        /// NullReferenceException here rather than later.
        /// </summary>
        public GtContSimpleNodeData(int guid, NetworkControlId networkControlId) : base(guid)
        {
            Name = networkControlId.Name;
            Regularity = networkControlId.Regularity;
            Regular = networkControlId.Regular;
            Index = networkControlId.Index;
            Location = networkControlId.Location;
        }

        [DataMember]
        public string Name { get; private set; }

        [DataMember]
        public AssignerRegularity Regularity { get; private set; }

        [DataMember]
        public int Regular { get; private set; }

        [DataMember]
        public int Index { get; private set; }

        [DataMember]
        public AssignerControlLocation Location { get; private set; }

        public override string ToString()
        {
            return string.Format("{0}, Name={1}", base.ToString(), Name);
        }

        protected override string GetName()
        {
            return Name;
        }
    }
}
