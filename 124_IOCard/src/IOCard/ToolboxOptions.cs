/*
 * Represents one DAC channel, exposing its name and gain as DacSettings and mirroring changes in
 * both directions. GenerateAssistant builds the channels for a card. AllocateStub writes incoming
 * settings to the name memory and the gain item. The two event handlers report changes from those
 * sources back through ViewRegistry. Disposal releases the name memory and all contained items.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.IOCard
{
    internal class ToolboxOptions : ContextLoader<PRIRORA.NetworkTypes.IODevice.DacSettings>
    {
        /// <summary>
        /// Keyed by item kind. The Gain entry, read through RebuildPartition, must be a
        /// ResourceInfo&lt;ushort, double&gt;, because the casts on it are dereferenced without a
        /// null check.
        /// </summary>
        private readonly Dictionary<TreeNodeTable, IODevice.DeploymentManager> containedItems;
        private IODevice.Memory.IconContext queryCache;
        private ToolboxOptions(int id, IODevice.FileTable owner, IODevice.Memory.IconContext nameInMemory, Dictionary<TreeNodeTable, IODevice.DeploymentManager> containedItems) : base(id, owner, containedItems.Values.ToArray()) {
            NameInMemory = nameInMemory;
            this.containedItems = containedItems;
            // Runs last because it reads NameInMemory and containedItems, which must already be
            // set.
            OpenResource();
        }
        public IODevice.Memory.IconContext NameInMemory {
            get {
                return queryCache;
            }
            private set {
                queryCache = value;
            }
        }
        internal DeviceLayout RebuildPartition {
            get {
                return containedItems[TreeNodeTable.Gain] as DeviceLayout;
            }
        }
        internal DeviceLayout DisposeDeployment {
            get {
                return containedItems[TreeNodeTable.AchievedGain] as DeviceLayout;
            }
        }
        /// <summary>
        /// Builds a new DacSettings on each read, so changing the returned object does not change
        /// the channel.
        /// </summary>
        public override PRIRORA.NetworkTypes.IODevice.DacSettings ExitPackage {
            get {
                if (Disposed) {
                    return null;
                }
                var result = new PRIRORA.NetworkTypes.IODevice.DacSettings();
                result.Name = NameInMemory.ViewDevice;
                result.Gain = (RebuildPartition as IODevice.ResourceInfo<ushort, double>).FormattedValue;
                return result;
            }
        }
        private void OpenResource() {
            NameInMemory.cancelHandle += DeleteResource;
            (RebuildPartition as IODevice.ResourceInfo<ushort, double>).ValueUpdated += OpenServer;
        }
        public override bool AllocateStub(PRIRORA.NetworkTypes.IODevice.DacSettings parameters) {
            if (Disposed) {
                return false;
            }
            if (parameters == null) {
                return false;
            }
            // Only fields flagged as set are written, so settings that carry just a name leave the
            // gain alone. The method returns true even when no field is set.
            if (parameters.FieldIsSet(PRIRORA.NetworkTypes.IODevice.DacSettings.Fields.Name)) {
                NameInMemory.UpdatePartition(parameters.Name);
            }
            if (parameters.FieldIsSet(PRIRORA.NetworkTypes.IODevice.DacSettings.Fields.Gain)) {
                (RebuildPartition as IODevice.ResourceInfo<ushort, double>).RequestSet(parameters.Gain);
            }
            return true;
        }
        protected override void Dispose(bool disposing) {
            try {
                if (disposing) {
                    IODevice.Memory.IconContext nameInMemory = NameInMemory;
                    if (nameInMemory != null) {
                        nameInMemory.Dispose();
                        NameInMemory = null;
                    }
                    Utils.ActionConverterPaneSite.LoadMenuItem(containedItems.Values);
                }
            }
            finally {
                // Sits in finally so the base disposal still runs if releasing the name or the
                // items throws.
                base.Dispose(disposing);
            }
        }
        public static ToolboxOptions[] GenerateAssistant(DeploymentLoader owner, IODevice.FileTable[] containers, IODevice.Memory.IconContext[] memory) {
            // Creates one MethodQueue per container, numbered by array position, and registers
            // them with the owner before any channel is built. Channel ids match these positions.
            // memory must have at least as many entries as containers.
            var containerMaps = containers.Select((container, idx) => new MethodQueue(owner, (ushort)idx)).ToArray();
            owner.ListAddin(containerMaps);
            return containers.Select((channel, idx) => new ToolboxOptions(idx, channel, memory[idx], containerMaps[idx].UpdateTeltanex)).ToArray();
        }
        /// <summary>
        /// Reports a name change as a DacSettings carrying only the new name.
        /// </summary>
        private void DeleteResource(object sender, PRIRORA.SolraLor.ParameterValueEventArgs<string> e) {
            var nameValue = new PRIRORA.NetworkTypes.IODevice.DacSettings();
            nameValue.Name = e.Value;
            ViewRegistry(nameValue);
        }
        /// <summary>
        /// Reports a gain update the same way DeleteResource reports a name change, carrying only
        /// the new gain.
        /// </summary>
        private void OpenServer(object sender, PRIRORA.SolraLor.ParameterValueEventArgs<double> e) {
            var gainValue = new PRIRORA.NetworkTypes.IODevice.DacSettings();
            gainValue.Gain = e.Value;
            ViewRegistry(gainValue);
        }
    }
}
