/*
 * A boolean function that can belong to an IntercancelSet. The constructor registers it with the
 * set, and each incoming value is checked with the set before the base class applies it. A slave
 * in a master-slave grouping that has at least one master and is not suspended skips that check,
 * so the value goes straight through.
 */
using PRIRORA.NetworkTypes;

namespace PRIRORA.GenericFunctionLib
{
    public abstract class IntercancellingBoolGenericFunction
        : BoolGenericFunction
    {
        private readonly IntercancelSet containerList;

        protected IntercancellingBoolGenericFunction(IntercancelSet intercancelSet,
                                                    BoolValueEventArgs initValue)
            : base(initValue, false)
        {
            containerList = intercancelSet;
            // With a null set the function stays independent, and SearchAction always proceeds.
            if (containerList != null)
            {
                containerList.AddFunction(this);
            }
        }

        internal override void SearchAction(ValueEventArgs nameToken)
        {
            var proceed = true;
            if (containerList != null)
            {
                var boolValue = (BoolValueEventArgs)nameToken;
                var masterSlaveGrouping = GenericGrouping as MasterSlaveGenericGrouping;
                var actingAsSlave =
                    masterSlaveGrouping != null
                    && masterSlaveGrouping.GetMasterFunctions()
                                .Count > 0
                    && !masterSlaveGrouping.SuspendAsSlave;
                if (!actingAsSlave)
                {
                    containerList.ResolveValueChange(this, boolValue.BoolValue, out proceed);
                }
            }

            if (proceed)
            {
                base.SearchAction(nameToken);
            }
        }
    }
}
