/*
 * Defines a boolean "Link" switch function for a processing block: a switch assigner with a single
 * "Link" label, snapshot storage tied to the block's automation section, and master/slave
 * grouping. When the framework asks for a hardware update, it raises an event carrying the current
 * value instead of writing to hardware itself. The default value is false.
 */
using System;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;

namespace AudioServer
{
    internal class ConfigSettings : BoolGenericFunction
    {
        static private readonly string[] linkLabels = new string[] { "Link" };

        public ConfigSettings(string name, BoolValueEventArgs startupValue, ProcessingBlock processingBlock)
            : base(startupValue/*Startup value*/, false /*Default Value*/ )
        {
            SetFunctions(new SwitchGenericAssignerFunction(name, processingBlock.Regularity, processingBlock.Regular,
                                                          0, linkLabels, this), 
                         new SnapshotStorageGenericStorage(this, processingBlock.AutoSection), 
                         new LinkToMasterSlaveGenericGrouping(this));
        }

        public event EventHandler<BoolValueEventArgs> urlInstanceAndparentLock;

        /// <summary>
        /// Copying the delegate to a local first means a listener that unsubscribes between the
        /// null check and the call cannot cause a null invocation.
        /// </summary>
        private void RaiseValueChanged(BoolValueEventArgs value)
        {
            EventHandler<BoolValueEventArgs> handler = this.urlInstanceAndparentLock;
            if ( handler != null)
            {
                handler(this, value);
            }
        }

        /// <summary>
        /// Listeners to the event do the real hardware work; this method only forwards the current
        /// value to them.
        /// </summary>
        protected override void UpdateHardware()
        {
            this.RaiseValueChanged(this.CurrentBoolValue);
        }
    }
}
