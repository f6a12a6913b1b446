/*
 * Abstract base that pairs a Signals value with registries of sources and destinations that
 * derived classes supply; the constructor asserts that the value is non-zero.
 */
using PRIRORA.SolraLor;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine.IO
{
    public abstract class RoutableIORegistry<TSource, TDest>
        where TSource : class, IRoutable
        where TDest : class, IRoutable
    {
        private readonly Signals signals;

        protected RoutableIORegistry(Signals signals)
        {
            PriroraAssert.Assert((uint) signals != 0);
            this.signals = signals;
        }

        public Signals Signals
        {
            get { return signals; }
        }

        public abstract Registry<TSource> Sources { get; }
        public abstract Registry<TDest> Dests { get; }
    }
}
