/*
 * Lets an enum-valued generic function switch which function groups sit at a swap point, according
 * to its current enum value. The constructor builds one FunctionGroupSwapper per configured swap
 * value, chooses a storage object from storageType, and then registers the instance in a static
 * pending list. MakeInitialSelections calls RefreshHardware on every pending instance under a lock
 * and then empties the list. An instance created after that call is only refreshed by this path if
 * MakeInitialSelections is called again. UpdateHardware looks up the swapper for the current value
 * and swaps it in.
 */
using System.Collections.Generic;
using PRIRORA.NetworkTypes;
using PRIRORA.GenericFunctionLib;

namespace PRIRORA.AssignerGroups.GenericFunction
{
   public static class GroupSelectionEnumGenericFunctionCollection
   {
      #region Registration

      /// <summary>
      /// Holds instances from construction until MakeInitialSelections, so each one is refreshed by
      /// that method at most once.
      /// </summary>
      private static readonly List<PRIRORA.GenericFunctionLib.GenericFunction> pendingFunctions = new List<PRIRORA.GenericFunctionLib.GenericFunction>();
      private static readonly object syncRoot = new object();

      public static void Register<TEnum>(GroupSelectionEnumGenericFunction<TEnum> function)
         where TEnum : struct, System.Enum
      {
         // Shares a lock with MakeInitialSelections, so registrations cannot change the list while
         // it is being walked.
         lock (syncRoot)
            pendingFunctions.Add(function);
      }
      #endregion

      #region Selection

      public static void MakeInitialSelections()
      {
         lock (syncRoot)
         {
            foreach (PRIRORA.GenericFunctionLib.GenericFunction item in pendingFunctions)
               item.RefreshHardware();
            // Later calls do nothing until new instances register.
            pendingFunctions.Clear();
         }
      }

      #endregion
   }

   public class GroupSelectionEnumGenericFunction<TEnum> : EnumGenericFunction<TEnum>
      where TEnum : struct, System.Enum

   {
      #region Private Members

      /// <summary>
      /// Keyed by enum value; a value with no entry causes no swap.
      /// </summary>
      private readonly Dictionary<TEnum, FunctionGroupSwapper> swappers;

      #endregion

      public GroupSelectionEnumGenericFunction(string name, AssignerRegularity regularity, int regular, int index, string[] legends,
                                               TEnum initValue,
                                               string parentGroupName, string swapPoint, FunctionGroupSpecifier[] parentGroupSpecifiers,
                                               TEnum[] swapValues, string[] containedGroupNames, FunctionGroupSpecifier[] containedGroupSpecifiers,
                                               GroupSelectionEnumGenericFunctionStorageType storageType = GroupSelectionEnumGenericFunctionStorageType.None,
                                               AutoSection snapshotAutoSection = AutoSection.NotSet)
      : base(EnumValueEventArgs<TEnum>.GetEnumValueEventArgs(initValue), null, false)
      {
         this.swappers = new Dictionary<TEnum, FunctionGroupSwapper>();
         // swapValues sets the count, and containedGroupSpecifiers and containedGroupNames are
         // read at the same index, so they must be at least as long; a repeated swap value makes
         // Dictionary.Add throw.
         int arrayLength = swapValues.Length;
         for (int swapValueIndex = 0;
              swapValueIndex < arrayLength;
              ++swapValueIndex)
         {
            FunctionGroupSpecifier containedGroupSpecifier = containedGroupSpecifiers[swapValueIndex];
            string containedGroupName = containedGroupNames[swapValueIndex];
            List<FunctionGroupSwapper.SwapFunctionGroupIdPair> parentSwapGroupIds = new List<FunctionGroupSwapper.SwapFunctionGroupIdPair>();
            // Builds one pair per parent specifier, using the contained specifier or, if that
            // entry is null, the parent specifier itself; for example, 2 parent specifiers and 3
            // swap values give 3 swappers of 2 pairs each.
            foreach (FunctionGroupSpecifier parentGroupSpecifier in parentGroupSpecifiers)
               parentSwapGroupIds.Add(new FunctionGroupSwapper.SwapFunctionGroupIdPair(parentGroupSpecifier.ToFunctionGroupId(parentGroupName),
                                                                                       (containedGroupSpecifier ?? parentGroupSpecifier).ToFunctionGroupId(containedGroupName)));
            FunctionGroupSwapper swappableFunctionGroup = new FunctionGroupSwapper();
            swappableFunctionGroup.AddGroups(swapPoint, parentSwapGroupIds);
            this.swappers.Add(swapValues[swapValueIndex], swappableFunctionGroup);
         }
         GenericStorage storage;
         switch (storageType)
         {
            case GroupSelectionEnumGenericFunctionStorageType.Snapshot:
            storage = new SnapshotStorageGenericStorage(this, snapshotAutoSection);
            break;

            case GroupSelectionEnumGenericFunctionStorageType.Showfile:
            storage = new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.Misc);
            break;

            // Covers None and any value not listed above.
            default:
               storage = new NoGenericStorage(this);
            break;
         }

         base.SetFunctions(new EnumGenericAssignerFunction<TEnum>(name, regularity, regular, index, legends, this, DisplayAs.DisplayAsEnum),
                           storage,
                           new NoGenericGrouping(this));
         GroupSelectionEnumGenericFunctionCollection.Register(this);
      }


      protected override void UpdateHardware()
      {
         // An unmapped current value leaves the groups as they are.
         if (this.swappers.TryGetValue(base.CurrentEnumValue.EnumValue, out FunctionGroupSwapper ugh))
            ugh.Swap();
      }
   }

   /// <summary>
   /// Read once in the constructor to choose the storage object.
   /// </summary>
   public enum GroupSelectionEnumGenericFunctionStorageType
   {
      None,
      Snapshot,
      Showfile
   }
}
