/*
 * A boolean switch function whose hardware update step only raises OptionChanged, so subscribers
 * react to the option whenever the base class asks for a hardware update. It builds on
 * SwitchBoolGenericFunction and fixes the grouping class to NoGrouping.
 */
using System;
using PRIRORA.NetworkTypes;
using PRIRORA.GenericFunctionLib;

namespace PRIRORA.AudioServer.Common.CentreSectionLib
{
    public class BoolOptionFunction : SwitchBoolGenericFunction
    {
        /// <summary>
        /// Forwards every argument to the base constructor except grouping, which is always
        /// NoGrouping, so callers cannot place this function in a group.
        /// </summary>
        public BoolOptionFunction(string functionName, AssignerRegularity regularity, int regular, int index, string[] legends,
                             BoolValueEventArgs initValue, GenericFunctionStorageClass storageClass = GenericFunctionStorageClass.NoStorage,
                             GenericStorageProjectItemType projectItemType = GenericStorageProjectItemType.Misc,
                             FileStorageCategory mementoFileStorageCategory = FileStorageCategory.Misc,
                             AutoSection snapshotStorageAutoSection = NetworkTypes.AutoSection.NotSet)
            : base(functionName, regularity, regular, index, legends, initValue, storageClass, GenericFunctionGroupingClass.NoGrouping,
                   projectItemType, mementoFileStorageCategory, snapshotStorageAutoSection)
        {
        }

        public event EventHandler OptionChanged;

        private void RaiseOptionChanged()
        {
            OptionChanged?.Invoke(this, EventArgs.Empty);
        }

        protected override void UpdateHardware()
        {
            RaiseOptionChanged(); // do NOT wait for memento callback to update - it would break batching.
        }
    }
}
