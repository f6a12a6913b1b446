/*
 * Holds a set of sources and a set of destinations. Each setter copies the given sequence into an
 * array, so a lazy query runs once and later changes to the caller's collection are not seen; null
 * stays null.
 */
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.RoutingEngine.IO
{
    public class RoutableIORange<TSource, TDest>
        where TSource : IRoutable
        where TDest : IRoutable
    {
        private IEnumerable<TSource> sources;
        private IEnumerable<TDest> dests;

        public RoutableIORange()
        {}

        public IEnumerable<TSource> Sources
        {
            get { return sources; }
            set { sources = value == null ? null : value.ToArray(); }
        }

        public IEnumerable<TDest> Dests
        {
            get { return dests; }
            set { dests = value == null ? null : value.ToArray(); }
        }
    }
}
