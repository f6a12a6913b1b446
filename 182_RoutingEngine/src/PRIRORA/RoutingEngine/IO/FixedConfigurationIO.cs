/*
 * An IO whose index and leg count are set once at construction and never change. Its IHasLegs
 * members are implemented explicitly, so callers reach NumLegs and the labeller only through that
 * interface. There is no labeller, and disposal does nothing unless a subclass overrides it.
 */
using System;
using PRIRORA.SolraLor;

namespace PRIRORA.RoutingEngine.IO
{

    public class FixedConfigurationIO : IIndexed<int>, IHasLegs, IDisposable
    {
        public FixedConfigurationIO(int index, int numLegs)
        {
            _index = index;
            _numLegs = numLegs;
        }

        public int Index => _index;

        int IHasLegs.NumLegs()
        {
            return _numLegs;
        }

        ILabelsFormat IHasLegs.FormatLabeller => null;

        /// <summary>
        /// Handlers are discarded on add and remove, so subscribers are never called; this holds
        /// because the leg count cannot change.
        /// </summary>
        event EventHandler<LegsConfigChangeEventArgs> IHasLegs.NumLegsChanged
        {
            add
            {
            }
            remove
            {
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Subclasses override this to release resources; the base releases nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
        }

        private readonly int _index;
        private readonly int _numLegs;
    }

}
