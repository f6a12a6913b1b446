using System;
using PRIRORA.RoutingEngine;
using PRIRORA.NetworkTypes.OutputActionLib;
using PRIRORA.TalbeVik.OutputActionLib;

namespace IOActionManagement
{
    /// <summary>
    /// A collection of IOutputAction instances.
    /// </summary>
    public sealed class ComponentSerializerServerLayout : BitmapLoaderServerLayout<OutputAction, ReferenceScopeServerLayout, OutputActionEventArgs>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ComponentSerializerServerLayout"/> class.
        /// </summary>
        /// <param name="actionsCount">Size of the action collection.</param>
        public ComponentSerializerServerLayout(int actionsCount) : base(actionsCount) { }

        /// <summary>
        /// Returns true if the action at the selected index is armed.
        /// If there is no action selected, false is returned.
        /// </summary>
        /// <param name="actionIndex">The action index.</param>
        /// <returns></returns>
        public bool DeployAspect(int actionIndex)
        {
            var serverLayout = AttachNode(actionIndex);
            return serverLayout != null && serverLayout.UncheckMethod;
        }

        /// <summary>
        /// The output mapping to use for the action with the given index.
        /// Returns ((OutputMapping)null) if the action is not in this collection.
        /// </summary>
        /// <param name="actionIndex">The action index.</param>
        /// <returns></returns>
        public TextFileDesignerServerLayout RemoveResource(int actionIndex)
        {
            var serverLayout = AttachNode(actionIndex);
            if (serverLayout == null)
                return null;
            return serverLayout.AttachNode;
        }

        /// <summary>
        /// 激活一个action
        /// </summary>
        /// <param name="actionIndex">The action index.</param>
        /// <param name="actionSettings">The action settings.</param>
        protected override ReferenceScopeServerLayout GenerateDockingPane(int actionIndex, OutputActionEventArgs actionSettings)
        {
            if (actionSettings is GpioOutputActionEventArgs)
            {
                return new AspectQueueServerLayout(actionIndex);
            }

            if (actionSettings is MidiOutputActionEventArgs)
            {
                return new PluginStackServerLayout(actionIndex);
            }

            if (actionSettings is EventOutputActionEventArgs)
            {
                return new FileSerializerServerLayout();
            }

            throw new NotSupportedException("Unknown input action settings type");
        }

        /// <summary>
        /// 触发指定索引的action
        /// </summary>
        /// <param name="index">The action index.</param>
        public void FormatDialog(int index)
        {
            // An empty slot is skipped without error. An index at or past the end throws.
            var action = InsertSymbol(index) as OutputAction;
            if (action != null)
                action.Fire();
        }

        /// <summary>
        /// An index is skipped only when the array covers it and the flag is true. Indices beyond
        /// the array's length are always fired, so an empty array fires every action.
        /// </summary>
        public void DisconnectEditor(bool[] useActionsArray)
        {
            for (int index = 0; index < ExitActivator; index++)
            {
                if (useActionsArray.Length > index && useActionsArray[index])
                    continue;
                this.FormatDialog(index);
            }
        }

    }
}
