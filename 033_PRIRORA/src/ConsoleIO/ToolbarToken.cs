/*
 * Shared IGeneratesGlobalTagUids service that hands out integer UIDs and keeps the last one issued
 * as its own value. The constructor starts with a null value and installs a global assigner,
 * console storage and no grouping. It then forces the stored value to load, so numbering resumes
 * from it. GenerateNext picks a random unused UID when no value is stored. Otherwise it counts
 * upward from the last UID, skipping any found in usedUids, and stores the result before returning
 * it.
 */
using System.ComponentModel.Composition;
using PRIRORA.GenericFunctionLib;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Tagging;
using PRIRORA.NetworkTypes;

namespace ConsoleIO
{
    [Export(typeof(IGeneratesGlobalTagUids))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    sealed class ToolbarToken : GenericFunction, IGeneratesGlobalTagUids, IGeneratesIntUids
    {
        [ImportingConstructor]
        public ToolbarToken()
            : base(new NullableIntValueEventArgs(null), true)
        {
            this.SetFunctions(new PRIRORA.GenericFunctionLib.NoGenericAssignerFunction(new FunctionId("GlobalTagUidFactory", AssignerRegularity.Global, 0, 0), this), new PRIRORA.GenericFunctionLib.ConsoleStorageGenericStorage(this), new PRIRORA.GenericFunctionLib.NoGenericGrouping(this));
            ((PRIRORA.GenericFunctionLib.ConsoleStorageGenericStorage)(base.GenericStorage)).ForceLoad();
        }

        protected override void UpdateHardware()
        {
        }

        void StoreLastUid(int uid)
        {
            SetValue(new NullableIntValueEventArgs(uid), false);
        }

        int PRIRORA.SolraLor.IGeneratesIntUids.GenerateNext(System.Collections.Generic.HashSet<int> usedUids)
        {
            NullableIntValueEventArgs currentValue = base.CurrentValue as NullableIntValueEventArgs;
            int groupTag;
            int? groupTagOrNull;
            if (null == currentValue || !currentValue.NullableIntValue.HasValue)
                groupTag = new PRIRORA.SolraLor.RandomIntUidGenerator().GenerateNext(usedUids);
            else
            {
                groupTagOrNull = currentValue.NullableIntValue;
                groupTag = groupTagOrNull.Value;
                // The loop always advances at least once, so the last UID is never issued twice.
                // Example: with 41 stored and 42 and 43 in usedUids, the result is 44.
                do
                    groupTag++;
                while (usedUids.Contains(groupTag));
            }
            this.StoreLastUid(groupTag);
            return groupTag;
        }
    }
}
