/*
 * Holds an ordered stack of streams in which each stream must be fed by the one below it. The
 * first stream is always accepted; a later one is accepted only if it takes input and the current
 * top gives output, otherwise CloseStub returns false and the stack is unchanged. IncreaseAction
 * reads the top or null, QuoteOptions empties the stack, and enumeration walks from bottom to top.
 */
using System.Collections;
using System.Collections.Generic;
using PRIRORA.RoutingEngine.Streaming;

namespace PRIRORA.RoutingEngine
{
    internal sealed class TreeNodeStackActivityService : IEnumerable<Stream>
    {
        private readonly List<Stream> list = new List<Stream>();

        public bool LoadActivity => this.list.Count > 0;

        public Stream IncreaseAction => this.list.Count > 0 ? this.list[this.list.Count - 1] : null;

        public bool CloseStub(Stream streamToAdd)
        {
            if (this.list.Count > 0)
            {
                if (!(streamToAdd is IStreamsIn)) return false;
                if (!(this.list[this.list.Count - 1] is IStreamsOut)) return false;
            }
            this.list.Add(streamToAdd);

            return true;
        }

        public void QuoteOptions()
        {
            this.list.Clear();
        }

        public IEnumerator<Stream> GetEnumerator()
        {
            return this.list.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
