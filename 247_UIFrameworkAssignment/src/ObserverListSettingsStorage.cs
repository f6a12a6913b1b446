/*
 * Builds a tree of condition sets and copies it into control and function groups. Extension
 * methods on AssignerScope form control, group and function ids from the scope's Regularity,
 * Regular and Index values. TextFileSiteConditionSet is an inner node that collects child sets
 * through InsertBuilder, and QueueInvokerConditionSet is a leaf holding one control id and an
 * optional function id. SolutionTypeConditionSet.HideEmulator walks a node's children depth first:
 * each leaf adds its control and one function, and each inner node adds a new nested group pair
 * and recurses into it.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.AssignerGroups;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;

namespace UIFramework.Assignment
{
    internal static class CommandListConditionSet
    {
        public static ControlId HideEmulator(this AssignerScope wrapper, string assignerName)
        {
            // The name is NamePrefix followed by assignerName, so a prefix "Main." and the name
            // "Ok" give "Main.Ok"; the other three scope values pass through unchanged.
            return new ControlId(wrapper.NamePrefix + assignerName, wrapper.Regularity, wrapper.Regular, wrapper.Index);
        }

        public static ControlGroupId PublishAssistant(this AssignerScope wrapper, string groupPrefix = "")
        {
            return new ControlGroupId(wrapper.NamePrefix + groupPrefix, wrapper.Regularity, wrapper.Regular, wrapper.Index);
        }

        public static NetworkFunctionId DeleteStore(this AssignerScope wrapper, string functionName, AssignerFunctionLocation functionIndex = AssignerFunctionLocation.After)
        {
            // The function name is used exactly as given, and functionIndex defaults to After when
            // omitted.
            return new NetworkFunctionId(functionName, wrapper.Regularity, wrapper.Regular, wrapper.Index, functionIndex);
        }

        public static FunctionGroupId AttachDialog(this AssignerScope wrapper, string groupSuffix = "")
        {
            return new FunctionGroupId(wrapper.NamePrefix + groupSuffix, wrapper.Regularity, wrapper.Regular, wrapper.Index);
        }
    }

    internal class TextFileSiteConditionSet : DialogSetConditionSet
    {
        /// <summary>
        /// Created on the first InsertBuilder call, so a node with no children keeps it null;
        /// children stay in insertion order, and adding the same set twice keeps both entries.
        /// </summary>
        private List<DialogSetConditionSet> stateMode;
        private readonly ControlGroupId strokeManager;
        private readonly FunctionGroupId fullModel;

        public TextFileSiteConditionSet(ControlGroupId clientManager, FunctionGroupId focusModel = null)
        {
            this.strokeManager = clientManager;
            this.fullModel = focusModel;
        }

        public ControlGroupId ControlGroupId                      { get { return this.strokeManager; } }
        public FunctionGroupId FunctionGroupId { get { return this.fullModel; } }
        public void InsertBuilder(DialogSetConditionSet request)
        {
            if(this.stateMode == null)
            {
                this.stateMode = new List<DialogSetConditionSet>();
            }

            this.stateMode.Add(request);
        }
        public override IEnumerable<DialogSetConditionSet> GenerateToolbar
        {
            get
            {
                IEnumerable<DialogSetConditionSet> ret = this.stateMode;
                // A null list becomes an empty sequence, so callers can enumerate any node without
                // checking for null.
                return ret ?? System.Linq.Enumerable.Empty<DialogSetConditionSet>();
            }
        }
    }

    internal abstract class DialogSetConditionSet
    {
        protected DialogSetConditionSet()
        {
        }

        public virtual IEnumerable<DialogSetConditionSet> GenerateToolbar
        {
            // The base type has no children, so leaves such as QueueInvokerConditionSet enumerate
            // as empty.
            get { yield break; }
        }
    }

    internal static class SolutionTypeConditionSet
    {
        public static void HideEmulator(this TextFileSiteConditionSet wrapper, ControlGroup clientManager, FunctionGroup clientModel)
        {
            foreach (var subRequest in wrapper.GenerateToolbar)
            {
                subRequest.PublishAssistant(clientManager, clientModel);
            }
        }

        private static void PublishAssistant(this DialogSetConditionSet wrapper, ControlGroup clientManager, FunctionGroup clientModel)
        {
            // The casts let each branch call the overload for the concrete type; a set that is
            // neither type is skipped and adds nothing.
            var subWrapper = wrapper as QueueInvokerConditionSet;
            if(null != subWrapper)
            {
                PublishAssistant(subWrapper, clientManager, clientModel);
            }
            else
            {
                var subWrapper2 = wrapper as TextFileSiteConditionSet;
                if(null != subWrapper2)
                {
                    PublishAssistant(subWrapper2, clientManager, clientModel);
                }
            }
        }

        private static void PublishAssistant(this QueueInvokerConditionSet wrapper, ControlGroup clientManager, FunctionGroup clientModel)
        {
            clientManager.AddControl(wrapper.ControlId);
            var functionId = wrapper.FunctionId;
            // A missing function id is replaced by GroupBuilder.NoFunctionId, so every control
            // added here is matched by exactly one function entry.
            clientModel.AddFunction(functionId!=null?functionId:GroupBuilder.NoFunctionId);
        }

        private static void PublishAssistant(this TextFileSiteConditionSet wrapper, ControlGroup clientManager, FunctionGroup clientModel)
        {
            // The new group pair is attached to the parent groups before the children are walked,
            // and the recursive call then fills it; the recursion goes as deep as the tree's
            // nesting.
            var manager4Level = new ControlGroup(wrapper.ControlGroupId, AssignerControlLocation.After);
            var model4Level = new FunctionGroup(wrapper.FunctionGroupId);

            clientManager.AddControlGroup(manager4Level);
            clientModel.AddFunctionGroup(model4Level);

            // This resolves to the TextFileSiteConditionSet extension above, which walks this
            // node's own children into the new groups.
            wrapper.HideEmulator(manager4Level, model4Level);
        }

    }

    internal class QueueInvokerConditionSet : DialogSetConditionSet
    {
        private readonly ControlId packageCorrelationId;
        private readonly NetworkFunctionId referenceFunctionId;

        public QueueInvokerConditionSet(ControlId clientCorrelationId, NetworkFunctionId clientFunctionId = null)
        {
            this.packageCorrelationId = clientCorrelationId;
            this.referenceFunctionId = clientFunctionId;
        }

        public ControlId ControlId { get { return this.packageCorrelationId; } }
        public NetworkFunctionId FunctionId { get { return this.referenceFunctionId; } }
    }
}
