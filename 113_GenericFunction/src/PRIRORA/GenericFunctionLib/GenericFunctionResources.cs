using System.Diagnostics;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace PRIRORA.GenericFunctionLib
{
    /// <summary>
    ///     Provides static access to resources used when constructing <see cref="GenericFunction" /> objects.
    /// </summary>
    public static class GenericFunctionResources
    {
        #region Othes

        /// <summary>
        ///     Makes the generic storage specified by storageClass to be used with the function specified
        ///     in parentGenericFunction, and connects those objects together.  If various generic storage
        ///     types require parameters, these are set from the single value set that other generic storages
        ///     of all types may use.
        /// </summary>
        /// <param name="storageClass">The storage class.</param>
        /// <param name="parentGenericFunction">
        ///     The function for which we are creating the generic storage.
        /// </param>
        /// <param name="regularity">The regularity.</param>
        /// <param name="projectItemType">Type of the project item.</param>
        /// <param name="mementoFileStorageCategory">
        ///     The memento file storage category.
        /// </param>
        /// <param name="snapshotStorageAutoSection">The snapshot storage auto section.</param>
        /// <returns>
        ///     The made generic generic storage.
        /// </returns>
        // ReSharper disable once MemberCanBePrivate.Global
        public static GenericStorage MakeGenericStorage(GenericFunctionStorageClass storageClass, GenericFunction parentGenericFunction,
                                                        AssignerRegularity regularity,
                                                        GenericStorageProjectItemType projectItemType = GenericStorageProjectItemType.Misc,
                                                        FileStorageCategory mementoFileStorageCategory = FileStorageCategory.Misc,
                                                        AutoSection snapshotStorageAutoSection = AutoSection.NotSet)
        {
            // Left null when a case cannot build a storage, which triggers the fallback below.
            GenericStorage result = null;

            switch (storageClass)
            {
            case GenericFunctionStorageClass.ShowfileStorage:
                result = new ShowfileStorageGenericStorage(parentGenericFunction, projectItemType);
                break;
            case GenericFunctionStorageClass.ClearOnlyShowfileStorage:
                result = new ClearOnlyShowfileStorageGenericStorage(parentGenericFunction, projectItemType);
                break;
            case GenericFunctionStorageClass.ConsoleStorage:
                result = new ConsoleStorageGenericStorage(parentGenericFunction);
                break;
            case GenericFunctionStorageClass.NoStorage:
                result = new NoGenericStorage(parentGenericFunction);
                break;
            case GenericFunctionStorageClass.SnapshotStorage:
                result = new SnapshotStorageGenericStorage(parentGenericFunction, snapshotStorageAutoSection);
                break;
            case GenericFunctionStorageClass.OffsetRealSnapshotStorage:
                // A function that is not a RealGenericFunction leaves result null, so it falls
                // back to NoGenericStorage and logs an error.
                var realParentGenericFunction = parentGenericFunction as RealGenericFunction;
                if (realParentGenericFunction != null)
                {
                    result = new OffsetRealSnapshotStorageGenericStorage(realParentGenericFunction, snapshotStorageAutoSection);
                }
                break;
            case GenericFunctionStorageClass.FactorRealSnapshotStorage:
                // Like the offset case, a function that is not a RealGenericFunction leaves result
                // null and falls back.
                var realFactorParentGenericFunction = parentGenericFunction as RealGenericFunction;
                if (realFactorParentGenericFunction != null)
                {
                    result = new FactorRealSnapshotStorageGenericStorage(realFactorParentGenericFunction, snapshotStorageAutoSection);
                }
                break;
            case GenericFunctionStorageClass.MementoFileStorage:
                result = new MementoFileStorageGenericStorage(parentGenericFunction, regularity, mementoFileStorageCategory);
                break;
            case GenericFunctionStorageClass.ClearOnlyMementoFileStorage:
                result = new ClearOnlyMementoFileStorageGenericStorage(parentGenericFunction, regularity, mementoFileStorageCategory);
                break;
            } // switch end

            // if we haven't found a valid storage class, use one without storage
            if (null == result)
            {
                genericFunctionResourcesTraceSource.TraceEvent(TraceEventType.Error, 0, "MakeGenericStorage cannot create storage of type {0} for {1}", storageClass, parentGenericFunction);
                result = new NoGenericStorage(parentGenericFunction);
            }

            return result;
        }

        /// <summary>
        ///     Makes the generic grouping.
        /// </summary>
        /// <param name="groupingClass">The grouping class.</param>
        /// <param name="parentGenericFunction">The parent generic function.</param>
        /// <returns>
        ///     The made generic grouping.
        /// </returns>
        // ReSharper disable once MemberCanBePrivate.Global
        public static GenericGrouping MakeGenericGrouping(GenericFunctionGroupingClass groupingClass, GenericFunction parentGenericFunction)
        {
            // Stays null for unknown classes, or when the function type does not fit the grouping,
            // and that triggers the default below.
            GenericGrouping result = null;

            switch (groupingClass)
            {
            case GenericFunctionGroupingClass.BoolRelativeGrouping:
                // Relative bool grouping needs a BoolGenericFunction. Any other type falls through
                // to NoGenericGrouping.
                var boolParentGenericFunction = parentGenericFunction as BoolGenericFunction;
                if (null != boolParentGenericFunction)
                {
                    result = new BoolRelativeMasterSlaveGenericGrouping(boolParentGenericFunction);
                }
                break;
            case GenericFunctionGroupingClass.OffsetRelativeGrouping:
                // Offset and factor groupings need a RealGenericFunction, because they use its
                // real value and its limits.
                var realOffsetParentGenericFunction = parentGenericFunction as RealGenericFunction;
                if (null != realOffsetParentGenericFunction)
                {
                    result = new OffsetRelativeMasterSlaveGenericGrouping(realOffsetParentGenericFunction);
                }
                break;
            case GenericFunctionGroupingClass.FactorRelativeGrouping:
                var realFactorParentGenericFunction = parentGenericFunction as RealGenericFunction;
                if (null != realFactorParentGenericFunction)
                {
                    result = new FactorRelativeMasterSlaveGenericGrouping(realFactorParentGenericFunction);
                }
                break;
            case GenericFunctionGroupingClass.LinkToGrouping:
                result = new LinkToMasterSlaveGenericGrouping(parentGenericFunction);
                break;
            case GenericFunctionGroupingClass.NoGrouping:
                result = new NoGenericGrouping(parentGenericFunction);
                break;
            case GenericFunctionGroupingClass.NoGroupingMasterSlave:
                result = new NoGroupingMasterSlaveGenericGrouping(parentGenericFunction);
                break;
            } // switch end

            // if we didn't find a valid grouping class, use a default one
            if (null == result)
            {
                genericFunctionResourcesTraceSource.TraceEvent(TraceEventType.Error, 0, "MakeGenericGrouping " + "Cannot create grouping of type {0} for {1}", groupingClass, parentGenericFunction);

                // default to no grouping
                result = new NoGenericGrouping(parentGenericFunction);
            }

            return result;
        }
        #endregion

        #region Fields

        private static readonly SeverityTraceSource genericFunctionResourcesTraceSource = new SeverityTraceSource("GenericFunctionResources");

        #endregion
    }
}
