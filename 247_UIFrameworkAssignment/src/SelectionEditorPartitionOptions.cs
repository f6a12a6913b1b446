using PRIRORA.AssignerGroups;
using PRIRORA.UtilsLib;
// ReSharper disable RedundantExtendsListEntry

namespace UIFramework.Assignment
{
    /// <summary>
    /// Методы расширения
    /// </summary>
    internal static class SelectionEditorPartitionOptions
    {
        /// <summary>
        /// Метод расширения, позволяющий устранить зависимость от работы с элементами управления
        /// </summary>
        /// <param name="groupNode">Класс элемента дерева заготовок элементов интерфейса</param>
        /// <param name="controlGroup">Группа элементов управления</param>
        /// <param name="functionGroup">Группа функций ядра</param>
        public static void TogglePlugin(
            this ComponentDesignerPartitionOptions groupNode,
            ControlGroup controlGroup,
            FunctionGroup functionGroup)
        {
            PriroraAssert.Assert(groupNode != null, "groupNode != null");
            PriroraAssert.Assert(controlGroup != null, "controlGroup != null");
            PriroraAssert.Assert(functionGroup != null, "functionGroup != null");

            // Children are visited in insertion order, and each is added into the groups passed
            // in, not into new ones.
            foreach (var childNode in groupNode.DisposeFunction)
            {
                AddNode(childNode, controlGroup, functionGroup);
            }
        }
        /// <summary>
        /// Метод расширения, позволяющий устранить зависимость от работы с элементами управления
        /// </summary>
        /// <param name="node">Класс элемента дерева заготовок элементов интерфейса</param>
        /// <param name="controlGroup">Группа элементов управления</param>
        /// <param name="functionGroup">Группа функций ядра</param>
        private static void AddNode(
            this ProcessQueuePartitionOptions node, 
            ControlGroup controlGroup, 
            FunctionGroup functionGroup)
        {
            PriroraAssert.Assert(node != null, "node != null");
            PriroraAssert.Assert(controlGroup != null, "controlGroup != null");
            PriroraAssert.Assert(functionGroup != null, "functionGroup != null");

            // Nodes of any other type fall through the switch and are silently skipped.
            switch (node)
            {
                case ActivatorTreePartitionOptions terminalNode:
                    // Overload resolution picks the terminal-node method here by the static type
                    // of the pattern variable, so this is not a recursive call to itself.
                    AddNode(terminalNode, controlGroup, functionGroup);
                    break;
                case ComponentDesignerPartitionOptions groupNode:
                    AddNode(groupNode, controlGroup, functionGroup);
                    break;
            }
        }
        /// <summary>
        /// Метод расширения, позволяющий устранить зависимость от работы с элементами управления
        /// </summary>
        /// <param name="terminalNode">Интерактивный узел дерева заготовок элементов интерфейса</param>
        /// <param name="controlGroup">Группа элементов управления</param>
        /// <param name="functionGroup">Группа функций ядра</param>
        private static void AddNode(
            this ActivatorTreePartitionOptions terminalNode, 
            ControlGroup controlGroup, 
            FunctionGroup functionGroup)
        {
            PriroraAssert.Assert(terminalNode != null, "terminalNode != null");
            PriroraAssert.Assert(controlGroup != null, "controlGroup != null");
            PriroraAssert.Assert(functionGroup != null, "functionGroup != null");

            // Every terminal node adds one control, even when its control identifier is null.
            controlGroup.AddControl(terminalNode.ControlId, null);

            // A function slot is always added, using the no-function identifier when none is set,
            // so the function group keeps one entry per control in the same order.
            functionGroup.AddFunction(terminalNode.FunctionId ?? GroupBuilder.NoFunctionId);
        }

        private static void AddNode(
            this ComponentDesignerPartitionOptions groupNode,
            ControlGroup parentControlGroup,
            FunctionGroup parentFunctionGroup)
        {
            PriroraAssert.Assert(groupNode != null, "groupNode != null");
            PriroraAssert.Assert(parentControlGroup != null, "parentControlGroup != null");
            PriroraAssert.Assert(parentFunctionGroup != null, "parentFunctionGroup != null");

            // Each group node opens a nested control group placed after its parents and a matching
            // nested function group, keeping both trees the same shape.
            var controlGroup = new ControlGroup(groupNode.ControlGroupId,
                PRIRORA.NetworkTypes.AssignerControlLocation.AfterParents);
            var functionGroup = new FunctionGroup(groupNode.FunctionGroupId);

            // The new groups are attached to the parents before their children are filled in, so
            // they appear in the parent at this position whatever the child count.
            parentControlGroup.AddControlGroup(controlGroup);
            parentFunctionGroup.AddFunctionGroup(functionGroup);

            // Recurses into this group's children with the new groups as their parents.
            groupNode.TogglePlugin(controlGroup, functionGroup);
        }
    }
}
