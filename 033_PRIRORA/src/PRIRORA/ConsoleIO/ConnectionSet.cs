/*
 * Hands out integer uids for global tags and keeps the last one issued as this function's current
 * value. The constructor starts with a null value, attaches console storage and forces a load, so
 * a stored last uid is in place before GenerateNext runs. GenerateNext starts from a random uid
 * when nothing is stored. Otherwise it counts up from the last uid, and it stores each result.
 */
using System.Collections.Generic;
using PRIRORA.SolraLor;
using PRIRORA.ConsoleIO;
using PRIRORA.GenericFunctionLib;
using PRIRORA.SolraLor.Tagging;
using System.ComponentModel.Composition;
using PRIRORA.NetworkTypes;

namespace PRIRORA.ConsoleIO
{
    [Export(typeof(IGeneratesGlobalTagUids))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class ConnectionSet :
        GenericFunction, IGeneratesGlobalTagUids, IGeneratesIntUids
    {
        [ImportingConstructor]
        public ConnectionSet()
            : base(new NullableIntValueEventArgs(null), true)
        {
            this.SetFunctions(new NoGenericAssignerFunction(
                                  new FunctionId("GlobalTagUidFactory", AssignerRegularity.Global, 0, 0), this),
                              new ConsoleStorageGenericStorage(this),
                              new NoGenericGrouping(this));
            ((ConsoleStorageGenericStorage)this.GenericStorage).ForceLoad();
        }

        protected override void UpdateHardware()
        {
        }

        private void StoreLastUid(int uid)
        {
            // The assumption is that someone else somewhere verified that this value is, in fact, unique.
            this.SetValue(new NullableIntValueEventArgs(uid), false);
        }

        int IGeneratesIntUids.GenerateNext(HashSet<int> invalidUids)
        {
            int uid;
            NullableIntValueEventArgs current = this.CurrentValue as NullableIntValueEventArgs;
            int? value;
            if (current == null || !((value = current.NullableIntValue).HasValue))
            {
                // We need to start from the full set of 32-bit random uids.
                IGeneratesIntUids generator = new RandomIntUidGenerator();
                uid = generator.GenerateNext(invalidUids);
            }
            else
            {
                // We need to increment the last uid.
                value = current.NullableIntValue;
                uid = value.Value;
                // Go to the next available uid.
                do
                {
                    // Example: last uid 41 with invalidUids {42, 43} goes 42, 43, then stops at
                    // 44.
                    uid++;
                } while (invalidUids.Contains(uid));
            }

            // Storing the uid makes the next call continue counting from it rather than picking a
            // new random start.
            this.StoreLastUid(uid);

            return uid;
        }
    }
}
