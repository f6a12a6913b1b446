/*
 * A switch in an intercancelling set which, when it turns on, applies its own list of section
 * types (one per band) to the owning block through ExtractAssembly. The list starts empty and is
 * filled by ToggleXmlFile. ExtractAssembly reads indexes 0 to PublishPage-1, so the list must hold
 * an entry for every band before the switch turns on. A null entry means that band stays as it is.
 */
using System.Collections.Generic;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    /// <summary>
    /// Switch function that selects a set of section types for the EQs of a block
    /// </summary>
    internal class FiltEQMultiSectionTypeFunction : IntercancellingBoolGenericFunction
    {
        private readonly PluginProvider block;
        private readonly List<TeltanexService> sectionTypes;

        public FiltEQMultiSectionTypeFunction(string name, string[] legends, AssignerRegularity regularity, int group, int blockIndex, BoolValueEventArgs defaultValue, PluginProvider owner, IntercancelSet intercancelSet)
            : base(intercancelSet, defaultValue)
        {
            SetFunctions(new SwitchGenericAssignerFunction(name, regularity, group, blockIndex, legends, this),
                         new SnapshotStorageGenericStorage(this, owner.AutoSection),
                         new LinkToMasterSlaveGenericGrouping(this));

            // register as default function if default is enabled
            if (defaultValue.BoolValue)
            {
                // A switch that starts on becomes its set's default.
                intercancelSet.SetDefaultFunction(this);
            }

            block = owner;
            // PublishPage is passed only as the starting capacity, so the list holds no entries
            // yet.
            sectionTypes = new List<TeltanexService>(owner.PublishPage);
        }

        public void ToggleXmlFile(int index, TeltanexService sectionType)
        {
            sectionTypes.Insert(index, sectionType);
        }

        protected override void UpdateHardware()
        {
            PluginProvider.nameToken.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "FiltEQMultiSectionTypeFunction: UpdateHardware() called with value {0}", CurrentBoolValue);
            // Turning the switch off does nothing; only the switch that becomes true pushes its
            // section types.
            if (CurrentBoolValue.BoolValue)
            {
                block.ExtractAssembly(sectionTypes);
            }
        }
    }
}
