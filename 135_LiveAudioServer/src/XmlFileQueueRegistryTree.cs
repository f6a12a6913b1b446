/*
 * MEF exports this shared text assigner function, which holds the Live Dante Expansion network
 * device name, starting from empty text. At construction its input is marked invalid when
 * DatabaseContextRegistryTree.TestStream is true. Each UpdateHardware call raises nextValues so
 * listeners can reread the name.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

using System;
using System.ComponentModel.Composition;

namespace LiveAudioServer
{
    /// <summary>
    /// This component wraps up the Live Dante Expansion network device name.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    internal sealed class XmlFileQueueRegistryTree : DatabaseSiteRegistryTree
    {
        public XmlFileQueueRegistryTree() : base(new TextValueEventArgs(string.Empty))
        {
            base.PrintFunction(new LineOptionsRegistryTree(NameFunctionId, NameLabels, this), new TextFileStackRegistryTree(this), new ToolboxOptionsRegistryTree(this));
            // Input validity depends on a static flag read once here, so a later change to that
            // flag does not affect this instance.
            if(DatabaseContextRegistryTree.TestStream)
            {
                GenericAssignerFunction.SetInputValidity(InputValidity.Invalid, true);
            }
        }

        private static readonly string[] NameLabels = new[]{"LDEN", "LDE Name", "Live Dante Expansion device name"};

        /// <summary>
        /// Function ID "NetworkDeviceName" at core-router index 1 is what other code uses to look
        /// this function up.
        /// </summary>
        private static readonly FunctionId NameFunctionId = new FunctionId("NetworkDeviceName", AssignerRegularity.LdeCoreRouter, 1, 0);

        protected override void UpdateHardware()
        {
            OnNameChanged();
        }

        public event EventHandler nextValues;

        private void OnNameChanged()
        {
            // Copying the delegate to a local first means an unsubscribe between the null check
            // and the call cannot cause a null invocation.
            var eventHandler = this.nextValues;
            if (eventHandler != null)
            {
                eventHandler(this, EventArgs.Empty);
            }
        }
    }
}
