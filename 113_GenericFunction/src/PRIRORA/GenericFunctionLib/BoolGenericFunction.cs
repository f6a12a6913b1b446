/*
 * Boolean flavour of GenericFunction. The constructor passes a BoolValueEventArgs initial value to
 * the base, and both properties cast the current or ungrouped value back to BoolValueEventArgs to
 * read it.
 */
using System.Diagnostics.CodeAnalysis;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.TalbeVik;
using PRIRORA.Severity;

namespace PRIRORA.GenericFunctionLib
{
    public abstract class BoolGenericFunction : GenericFunction
    {
        protected BoolGenericFunction(BoolValueEventArgs initValue, bool excludeFromLinking = false) : base(initValue, excludeFromLinking)
        {
        }
        public BoolValueEventArgs CurrentBoolValue => (BoolValueEventArgs)CurrentValue;

        public bool LocallyOnWithoutGrouping => ((BoolValueEventArgs)CurrentUngroupedValue).BoolValue;
    }
}
