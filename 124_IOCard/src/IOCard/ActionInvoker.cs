/*
 * Gain-offset tree node, named after PluginContext.GainOffset, that recomputes itself whenever a
 * bool option it watches changes, and treats each option's current FormattedValue as whether that
 * option is active.
 */
using System;

using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;
using PRIRORA.Severity;
using PRIRORA.IODevice.Memory.NodeEditor;
using PRIRORA.SolraLor;
using PRIRORA;



namespace PRIRORA.IOCard
{
    internal sealed class ActionInvoker : TreeNodeType
    {
        public ActionInvoker(RegistrySet partition)
            : base(partition)
        {
        }

        public override string Name
        {
            get { return PluginContext.GainOffset.ToString(); }
        }

        protected override void QuoteVector(SelectionStack<bool> relativeOffsetParameter)
        {
            // Every ValueUpdated of the option, whatever its new value, leads to EditTreeNode
            // through DisposeCommand.
            relativeOffsetParameter.ValueUpdated += DisposeCommand;
        }

        protected override bool SaveEmulator(SelectionStack<bool> setting)
        {
            return setting.FormattedValue;
        }

        private void DisposeCommand(object sender, EventArgs cache)
        {
            EditTreeNode();
        }
    }
}
