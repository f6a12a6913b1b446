/*
 * Holds a fixed group of addressed routables, passed either as separate arguments or as one array.
 * An array passed directly is stored by reference and returned as is by All, and a call with no
 * arguments gives an empty array.
 */
namespace PRIRORA.RoutingEngine.IO
{
    public sealed class AddressedRoutables<TRoutable> where TRoutable : class, IRoutable
    {
        public AddressedRoutables(params AddressedRoutable<TRoutable>[] all)
        {
            _all = all;
        }

        public AddressedRoutable<TRoutable>[] All => _all;

        private readonly AddressedRoutable<TRoutable>[] _all;

    }

}
