/*
 * A concrete on/off switch built on the intercancelling boolean base. Three constructors chain
 * down to the FunctionId one: a bool initial value becomes a BoolValueEventArgs, and name,
 * regularity, regular and index become a FunctionId. That last constructor joins an optional
 * IntercancelSet through the base class. It then installs a SwitchGenericAssignerFunction, a
 * storage chosen by storage class and a grouping chosen by grouping class. The defaults give no
 * storage, no grouping, a Misc project item and file category, an unset auto section and no
 * intercancel set.
 */
using System;

using PRIRORA.NetworkTypes;

namespace PRIRORA.GenericFunctionLib
{
    public class SwitchBoolGenericFunction : IntercancellingBoolGenericFunction
    {
        /// <summary>
        /// Default argument values are repeated on each overload, so changing a default means
        /// changing it in all three constructors.
        /// </summary>
        public SwitchBoolGenericFunction(string functionName, AssignerRegularity regularity, int regular, int index,
                                        string[] legends,
                                        bool initValue = false,
                                        GenericFunctionStorageClass storageClass = GenericFunctionStorageClass.NoStorage,
                                        GenericFunctionGroupingClass groupingClass = GenericFunctionGroupingClass.NoGrouping,
                                        GenericStorageProjectItemType projectItemType = GenericStorageProjectItemType.Misc,
                                        FileStorageCategory mementoFileStorageCategory = FileStorageCategory.Misc,
                                        AutoSection snapshotStorageAutoSection = AutoSection.NotSet,
                                        IntercancelSet intercancelSet = null)
            : this(functionName, regularity, regular, index, legends, BoolValueEventArgs.GetBoolValueEventArgs(initValue), storageClass, groupingClass, projectItemType: projectItemType, mementoFileStorageCategory: mementoFileStorageCategory, snapshotStorageAutoSection: snapshotStorageAutoSection, intercancelSet: intercancelSet)
        {
        }

        public SwitchBoolGenericFunction(string functionName, AssignerRegularity regularity, int regular, int index,
                                        string[] legends,
                                        BoolValueEventArgs initValue,
                                        GenericFunctionStorageClass storageClass = GenericFunctionStorageClass.NoStorage,
                                        GenericFunctionGroupingClass groupingClass = GenericFunctionGroupingClass.NoGrouping,
                                        GenericStorageProjectItemType projectItemType = GenericStorageProjectItemType.Misc,
                                        FileStorageCategory mementoFileStorageCategory = FileStorageCategory.Misc,
                                        AutoSection snapshotStorageAutoSection = AutoSection.NotSet,
                                        IntercancelSet intercancelSet = null)
            : this(new FunctionId(functionName, regularity, regular, index), legends, initValue, storageClass, groupingClass, projectItemType: projectItemType, mementoFileStorageCategory: mementoFileStorageCategory, snapshotStorageAutoSection: snapshotStorageAutoSection, intercancelSet: intercancelSet)
        {
        }

        public SwitchBoolGenericFunction(FunctionId functionId, string[] legends, BoolValueEventArgs initValue,
                                        GenericFunctionStorageClass storageClass = GenericFunctionStorageClass.NoStorage,
                                        GenericFunctionGroupingClass groupingClass = GenericFunctionGroupingClass.NoGrouping,
                                        GenericStorageProjectItemType projectItemType = GenericStorageProjectItemType.Misc,
                                        FileStorageCategory mementoFileStorageCategory = FileStorageCategory.Misc,
                                        AutoSection snapshotStorageAutoSection = AutoSection.NotSet,
                                        IntercancelSet intercancelSet = null)
            : base(intercancelSet, initValue)
        {
            // This runs after the base constructor has already added the switch to any intercancel
            // set, so the set can hold it before its assigner, storage and grouping exist. Storage
            // is built from the storage class plus the id's regularity, project item type, file
            // category and auto section.
            SetFunctions(
                new SwitchGenericAssignerFunction(functionId, legends, this),
                GenericFunctionResources.MakeGenericStorage(storageClass, this, functionId.Regularity, projectItemType, mementoFileStorageCategory, snapshotStorageAutoSection),
                GenericFunctionResources.MakeGenericGrouping(groupingClass, this));
        }

        protected override void UpdateHardware()
        {
            // nothing to be done
        }
    }
}
