/*
 * These are two boolean switch functions, each defaulting to false and bound to a
 * FaderDimProcessingBlock. Each one forwards hardware updates to that block. BuilderSet is kept in
 * showfile storage and calls LoadPlugin with its assigner index. ImageDictionary uses the dim
 * legends, has no storage, and calls BatchBuildConnection.
 */
using System;
using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.DisplayUtils;

namespace AudioServer
{
    internal class BuilderSet : BoolGenericFunction
    {
        private static readonly BoolValueEventArgs defaultValue = BoolValueEventArgs.False;
        private readonly FaderDimProcessingBlock owner;

        public BuilderSet( string name,
             AssignerRegularity regularity, int regular, int subIndex, FaderDimProcessingBlock tree)
           : base(defaultValue, false)
        {
            // The switch is labelled "Auto"/"Auto Dim", its value is saved with path processing in
            // the showfile, and it is grouped relative master-slave.
            SetFunctions(new SwitchGenericAssignerFunction(name, regularity, regular, subIndex,
                new[] { "Auto", "Auto Dim" }, this),
                new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.PathProcessing),
                new BoolRelativeMasterSlaveGenericGrouping(this));
            this.owner = tree;
        }

        protected override void UpdateHardware()
        {
            // The owner is passed this function's assigner index so it can tell which switch
            // changed.
            this.owner.LoadPlugin(GenericAssignerFunction.Index);
        }
    }

    internal class ImageDictionary : BoolGenericFunction
    {
        private static readonly BoolValueEventArgs defaultValue = BoolValueEventArgs.False;
        private readonly FaderDimProcessingBlock owner;

        public ImageDictionary( string name,
             AssignerRegularity regularity, int regular, int subIndex, FaderDimProcessingBlock tree)
           : base(defaultValue, false)
        {
            // NoGenericStorage means this switch's value is not persisted.
            SetFunctions(new SwitchGenericAssignerFunction(name, regularity, regular, subIndex,
                StandardLegends.DimLegends, this),
                new NoGenericStorage(this),
                new BoolRelativeMasterSlaveGenericGrouping(this));
            this.owner = tree;
        }

        protected override void UpdateHardware()
        {
            // No index is passed here, so the owner rebuilds without knowing which switch fired.
            this.owner.BatchBuildConnection();
        }
    }
}
