/*
 * Serializable node types for a debug view of the function and control group trees. Each derives
 * from GroupTreeNodeData, which is keyed by an integer guid, and adds its own DataMember
 * properties. Most of them override GetName to supply the displayed name. ToString adds one
 * summary field to the base string. All values are captured in the constructor and have private
 * setters, so each node is a snapshot taken when it was built. The detailed function node also
 * queries the running assigner at construction time.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.AssignerGroups
{
   /// <summary>
   /// DataContract serialization ignores members without DataMember, can fill private setters, and
   /// doesn't run these constructors when it deserializes.
   /// </summary>
   [DataContract]
   public class GtRootNodeData : GroupTreeNodeData
   { 
      /// <summary>
      /// Marks whether the node is the top of the function tree or of the control tree.
      /// </summary>
      public GtRootNodeData(int guid, RootNodeType rootNodeType) : base(guid)
      {
         RootNodeType = rootNodeType;
      }

      [DataMember]
      public RootNodeType RootNodeType { get; private set; }  // Function or Control

      public override string ToString()
      {
         return string.Format("{0}, RootNodeType={1}", base.ToString(), RootNodeType);
      }
   }

   [DataContract]
   public class GtNodeChildData : GroupTreeNodeData
   {
      /// <summary>
      /// ToList copies the children into a new list, so later changes to the source sequence don't
      /// reach this node; a null sequence throws.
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
      /// Reuses the wrapped node's guid, so the wrapper and the node it details share one identity
      /// while the root type tells which tree the node came from.
      /// </summary>
      public GtNodeDetailedData(RootNodeType rootNodeType, GroupTreeNodeData groupTreeNodeData)
         : base(groupTreeNodeData.Guid)
      {
         RootNodeType = rootNodeType;
         DetailedData = groupTreeNodeData;
      }

      [DataMember]
      public RootNodeType RootNodeType { get; private set; }  // Function or Control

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
      /// The three sets are stored as given, not copied, so later changes the caller makes to them
      /// show through this node.
      /// </summary>
      public GtFuncGroupsSimpleNodeData(int guid, string name, HashSet<AssignerRegularity> regularities, HashSet<int> regulars, HashSet<int> indices)
         : base(guid)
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

      /// <summary>
      /// Unlike the root, child-list and detailed wrapper nodes, this node supplies its own name
      /// instead of relying on the base GetName.
      /// </summary>
      protected override string GetName()
      {
         return Name;
      }
   }

   [DataContract]
   public class GtFuncGroupSimpleNodeData : GroupTreeNodeData
   {
      public GtFuncGroupSimpleNodeData(int guid, FunctionGroupId functionGroupId)
         : base(guid)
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
      /// Copies the group's swap points and reduces its control groups to their ids, so the node
      /// carries no live group objects.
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
      public GtFuncSimpleNodeData(int guid, NetworkFunctionId networkFunctionId)
         : base(guid)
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
      /// <summary>
      /// Fills AssignedControls and LastDisplayedValue from the local assigner when the node is
      /// built, so the values are current only as of construction.
      /// </summary>
      public GtFuncDetailedNodeData(int guid, NetworkFunctionId networkFunctionId) : base(guid)
      {
         NetworkFunctionId = networkFunctionId;

         // Looks up the function by all four id parts; a null result means the function isn't
         // known locally.
         var assignerFunction = Assigner.TheAssigner.FindFunctionLocally(networkFunctionId.Name,
            networkFunctionId.Regularity, networkFunctionId.Regular, networkFunctionId.Index);

         if (assignerFunction != null)
         {
            AssignedControls = assignerFunction.GetAssignedControlsString();

            // Both a null and an empty string from the function are shown as "None".
            if(string.IsNullOrEmpty(AssignedControls))
               AssignedControls = "None";

            // "None" means the function exists but has nothing displayed yet, which keeps it apart
            // from "Data Not Available" for a function that wasn't found.
            if (assignerFunction.LastDisplayedValue != null)
               LastDisplayedValue = assignerFunction.LastDisplayedValue.ToDisplayString();
            else
               LastDisplayedValue = "None";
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
      /// Same shape as the function groups node, but used for the control groups tree.
      /// </summary>
      public GtContGroupsSimpleNodeData(int guid, string name, HashSet<AssignerRegularity> regularities,
         HashSet<int> regulars, HashSet<int> indices) : base(guid)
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
      public GtContSimpleNodeData(int guid, NetworkControlId networkControlId)
         : base(guid)
      {
         // Name, regularity, regular and index come through the ControlId view, and Location comes
         // from the network id itself. All five are stored as separate serializable fields.
         Name = ((ControlId)networkControlId).Name;

         Regularity = ((ControlId)networkControlId).Regularity;

         Regular = ((ControlId)networkControlId).Regular;

         Index = ((ControlId)networkControlId).Index;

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
