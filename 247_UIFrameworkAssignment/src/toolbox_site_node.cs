/*
 * Holds a tree of assigner nodes and turns it into nested control and function groups. Group nodes
 * hold an ordered list of children and a pair of group ids, and terminal nodes hold a control id
 * and an optional function id. BuildGroups walks a group node's children in insertion order and
 * checks each node's runtime type. Each terminal adds its control and one function entry to the
 * current groups. Each child group node gets its own new pair of groups, which is attached to the
 * parents and then filled by recursion, so the group nesting mirrors the node tree.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.NetworkTypes;

namespace UIFramework.Assignment
{
    internal class AssignerGroupNode : AssignerNode
    {
        /// <summary>
        /// Stays null until the first AddChild, so a group that never gets children allocates no
        /// list.
        /// </summary>
        private List<AssignerNode> children;

        private readonly ControlGroupId controlGroupId;

        private readonly FunctionGroupId functionGroupId;

        /// <summary>
        /// The function group id may be left null; it is passed as is to the FunctionGroup created
        /// for this node during BuildGroups.
        /// </summary>
        public AssignerGroupNode(ControlGroupId controlGroupId, FunctionGroupId functionGroupId = null)
        {
            this.controlGroupId = controlGroupId;
            this.functionGroupId = functionGroupId;
        }

        public ControlGroupId ControlGroupId
        {
            get { return controlGroupId; }
        }

        public FunctionGroupId FunctionGroupId
        {
            get { return functionGroupId; }
        }

        public void AddChild(AssignerNode child)
        {
            if (children == null)
            {
                children = new List<AssignerNode>();
            }
            children.Add(child);
        }

        public override IEnumerable<AssignerNode> Children
        {
            get
            {
                // Exposes the list itself, so children added later also appear in an enumeration
                // that starts afterwards.
                IEnumerable<AssignerNode> result = children;
                // A group with no children yields an empty sequence rather than null, so callers
                // can enumerate without checks.
                return result ?? Enumerable.Empty<AssignerNode>();
            }
        }
    }

    internal abstract class AssignerNode
    {
        protected AssignerNode()
        {
        }

        /// <summary>
        /// By default a node has no children, which is what terminal nodes inherit.
        /// </summary>
        public virtual IEnumerable<AssignerNode> Children
        {
            get
            {
                yield break;
            }
        }
    }

    internal static class AssignerNodeExtensions
    {
        /// <summary>
        /// All three arguments must be non-null, and only direct children are visited here; deeper
        /// levels are reached through the recursive AddToGroups for group nodes.
        /// </summary>
        public static void BuildGroups(this AssignerGroupNode groupNode, PRIRORA.AssignerGroups.ControlGroup controlGroup, PRIRORA.AssignerGroups.FunctionGroup functionGroup)
        {
            PRIRORA.UtilsLib.PriroraAssert.Assert(groupNode != null, "groupNode != null");
            PRIRORA.UtilsLib.PriroraAssert.Assert(controlGroup != null, "controlGroup != null");
            PRIRORA.UtilsLib.PriroraAssert.Assert(functionGroup != null, "functionGroup != null");

            foreach (AssignerNode node in groupNode.Children)
            {
                node.AddToGroups(controlGroup, functionGroup);
            }
        }

        private static void AddToGroups(this AssignerNode node, PRIRORA.AssignerGroups.ControlGroup controlGroup, PRIRORA.AssignerGroups.FunctionGroup functionGroup)
        {
            PRIRORA.UtilsLib.PriroraAssert.Assert(node != null, "node != null");
            PRIRORA.UtilsLib.PriroraAssert.Assert(controlGroup != null, "controlGroup != null");
            PRIRORA.UtilsLib.PriroraAssert.Assert(functionGroup != null, "functionGroup != null");

            // The terminal type is checked first, and a node that is neither a terminal nor a
            // group is skipped without being added anywhere.
            AssignerTerminalNode terminalNode = node as AssignerTerminalNode;
            if (terminalNode != null)
            {
                terminalNode.AddToGroups(controlGroup, functionGroup);
                return;
            }

            AssignerGroupNode groupNode = node as AssignerGroupNode;
            if (groupNode != null)
            {
                groupNode.AddToGroups(controlGroup, functionGroup);
                return;
            }
        }

        private static void AddToGroups(this AssignerTerminalNode terminalNode, PRIRORA.AssignerGroups.ControlGroup controlGroup, PRIRORA.AssignerGroups.FunctionGroup functionGroup)
        {
            PRIRORA.UtilsLib.PriroraAssert.Assert(terminalNode != null, "terminalNode != null");
            PRIRORA.UtilsLib.PriroraAssert.Assert(controlGroup != null, "controlGroup != null");
            PRIRORA.UtilsLib.PriroraAssert.Assert(functionGroup != null, "functionGroup != null");

            controlGroup.AddControl(terminalNode.ControlId);

            // A terminal without a function id adds the builder's NoFunctionId, so every terminal
            // adds exactly one function entry to match its one control entry.
            functionGroup.AddFunction(terminalNode.FunctionId ?? PRIRORA.AssignerGroups.GroupBuilder.NoFunctionId);
        }

        private static void AddToGroups(this AssignerGroupNode groupNode, PRIRORA.AssignerGroups.ControlGroup parentControlGroup, PRIRORA.AssignerGroups.FunctionGroup parentFunctionGroup)
        {
            PRIRORA.UtilsLib.PriroraAssert.Assert(groupNode != null, "groupNode != null");
            PRIRORA.UtilsLib.PriroraAssert.Assert(parentControlGroup != null, "parentControlGroup != null");
            PRIRORA.UtilsLib.PriroraAssert.Assert(parentFunctionGroup != null, "parentFunctionGroup != null");

            // For example, if group G holds terminal T1 and group H, and H holds terminal T2, then
            // G's groups receive T1 and a new group pair for H, and that pair receives T2.
            var controlGroup = new PRIRORA.AssignerGroups.ControlGroup(groupNode.ControlGroupId);
            var functionGroup = new PRIRORA.AssignerGroups.FunctionGroup(groupNode.FunctionGroupId);

            // The new groups are attached to the parents before BuildGroups fills them.
            parentControlGroup.AddControlGroup(controlGroup);
            parentFunctionGroup.AddFunctionGroup(functionGroup, null);

            groupNode.BuildGroups(controlGroup, functionGroup);
        }
    }

    internal class AssignerTerminalNode : AssignerNode
    {
        private readonly ControlId controlId;

        private readonly NetworkFunctionId functionId;

        /// <summary>
        /// The function id is optional; when it is null, AddToGroups substitutes the builder's
        /// NoFunctionId.
        /// </summary>
        public AssignerTerminalNode(ControlId controlId, NetworkFunctionId functionId = null)
        {
            this.controlId = controlId;
            this.functionId = functionId;
        }

        public ControlId ControlId
        {
            get { return controlId; }
        }

        public NetworkFunctionId FunctionId
        {
            get { return functionId; }
        }
    }
}
