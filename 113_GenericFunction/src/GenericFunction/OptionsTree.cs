/*
 * Analogue counterpart of IconManager. It extends TreeNodeQueue, whose AssignerAction clamps a
 * real input to the store's range. Each result not flagged ignored is forwarded to an optional
 * LinkedPartner's SplitDomain through ExitStream with false. The constructor always passes NaN for
 * accelerateBelow and accelerateAbove, so callers cannot set them.
 */
using PRIRORA.Severity;
using PRIRORA.NetworkTypes;

namespace PRIRORA.GenericFunctionLib
{
    public class OptionsTree : TreeNodeQueue, ServerManager
    {
        private PartitionStream linkedPartner;

        //Analogue Core Assigner Graph Node
        public OptionsTree(FunctionId functionId, DisplayAs displayAs, string[] menuPath, StoreProvider store, bool inverted = false, ScaleType scaleType = ScaleType.Identity, double multiplier = 1,
            DisplayUnits displayUnits = DisplayUnits.Linear) : base(functionId, displayAs, menuPath, store, inverted, scaleType, double.NaN, double.NaN, multiplier, displayUnits)
        {
        }

        public PartitionStream LinkedPartner
        {
            get { return linkedPartner; }
            set
            {
                linkedPartner = value;
            }
        }

        public override ValueEventArgs AssignerAction(ValueEventArgs currentDisplayValue, ValueEventArgs currentUngroupedValue, ValueEventArgs linkedRawVal, out bool ignoreAction)
        {
            var rtn = base.AssignerAction(currentDisplayValue, currentUngroupedValue, linkedRawVal, out ignoreAction);
            if (ignoreAction)
                return rtn;
            // Reading the property once keeps the null check and the ExitStream call on the same
            // reference.
            var rev = LinkedPartner;
            if (rev != null)
                rev.SplitDomain.ExitStream(rtn, false);
            return rtn;
        }
    }
}
