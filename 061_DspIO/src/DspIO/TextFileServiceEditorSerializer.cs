/*
 * Wraps a single routable in a RoutableLeg whose index is always the constant 0.
 */
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine.IO;

namespace DspIO
{
    internal static class TextFileServiceEditorSerializer
    {
        public const int parentUri = 0;

        public static RoutableLeg<TRoutable> ReplaceBuilder<TRoutable>(this TRoutable routable) where TRoutable : class, IRoutable
            => new RoutableLeg<TRoutable>(routable, parentUri);
    }
}
