/*
 * Adds a linked partner to the switch-driven LED function in NetworkToken. The base works out the
 * boolean result first. Any result that is not flagged ignored is then pushed to the partner's
 * SplitDomain through ExitStream with false. With no partner set, it behaves just like
 * NetworkToken.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace PRIRORA.GenericFunctionLib
{
    public class IconManager : NetworkToken, ServerManager
    {
        private PartitionStream linkedPartner;

        //Status Core Assigner Graph Node
        //LED In-only Function Implementing Link Functionality
        public IconManager(FunctionId functionId, string[] menuPath, DialogCollection collection) :
            base(functionId, menuPath, collection)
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
            // Ignored results go back without forwarding, so the partner only sees accepted
            // values.
            if (ignoreAction)
                return rtn;
            // The property is read once into a local, so the null check and the call use the same
            // reference.
            var rev = LinkedPartner;
            if (rev != null)
                rev.SplitDomain.ExitStream(rtn, false);
            return rtn;
        }
    }
}
