/*
 * Declares a contract with two methods: one takes prepare event arguments, the other a display
 * string generator, value and prepare arguments and a flag.
 */
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;

namespace USBTiles
{
    public interface FunctionInvokerServerLayout
    {
        // Methods

        void FreeBuilder(PrepareEventArgs nextPropStore);
        void JoinTemplate(ValueDisplayStringGenerator nextPropStore, RealValueEventArgs syncObjectCache, RealPrepareEventArgs activeManager, bool wrapperDisposed);
    }
}
