/*
 * Provides a mono-mode selector over every StereoChannelMonoMode value, starting at MonoOff, with
 * an enum assigner, snapshot storage in the owner's auto section and master–slave grouping. Each
 * hardware update asks the owner to rebuild through ReduceForm.
 */
using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Enums;
using System;


namespace AudioServer
{
    internal class ProjectSettings : EnumGenericFunction<StereoChannelMonoMode>
    {
        /// <summary>
        /// Enum.GetValues returns every defined value ordered by underlying value, so the allowed
        /// list always matches the enum.
        /// </summary>
        public static readonly StereoChannelMonoMode[] activeReasonAndreasonCount = (StereoChannelMonoMode[])Enum.GetValues(typeof(StereoChannelMonoMode));
        private readonly TextFileToken owner;
        private static readonly string[] Legends = { "Mono", "Mono Mode"};
        private static readonly EnumValueEventArgs<StereoChannelMonoMode> DefaultValue = EnumValueEventArgs<StereoChannelMonoMode>.GetEnumValueEventArgs(StereoChannelMonoMode.MonoOff);
        public ProjectSettings(string functionName, AssignerRegularity regularity, int regular, int instance, TextFileToken owner) : base(DefaultValue, activeReasonAndreasonCount)
        {
            SetFunctions(new ActionLinkableEnumGenericAssignerFunction<StereoChannelMonoMode>(new FunctionId(functionName, regularity, regular, instance), Legends, this, DisplayAs.DisplayAsEnum), new SnapshotStorageGenericStorage(this, owner.EnableDockingPane.AutoSection), new LinkToMasterSlaveGenericGrouping(this));
            this.owner = owner;
        }
        protected override void UpdateHardware()
        {
            owner.ReduceForm();
        }
    }
}
