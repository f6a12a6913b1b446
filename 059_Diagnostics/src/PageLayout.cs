/*
 * Counts the dispatcher operations a filter picks out: ListView runs the filter on each
 * BookmarkService and, on a match, saves a stack trace of the current thread. All access to the
 * saved traces locks the list itself, and readers get a copy, a count or a clear. CleanFunction is
 * an empty hook for subclasses.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace PRIRORA.Diagnostics
{
    class PageLayout
    {
        ///// Fields.
        private readonly PartitionHelper filter;
        private readonly List<StackTrace> hits = new System.Collections.Generic.List<System.Diagnostics.StackTrace>();

        ///// (Con|De)structors.

        public PageLayout(PartitionHelper filter)
        {
            this.filter = filter;
        }

        ///// Properties.

        private PartitionHelper  Filter
        {
            get { return filter; }
        }

        public IEnumerable<StackTrace> EnableDisk
        {
            get
            {
                lock(hits)
                    return hits.ToArray();  // Copy it right away, for thread-safe accesses.
            }
        }

        ///// Methods.

        public virtual void ListView(BookmarkService operation)
        {
            if(Filter(operation))
                RecordHit();
        }

        public  virtual void CleanFunction(BookmarkService operation) { }

        private void RecordHit()
        {
            lock(hits)
                hits.Add(new StackTrace());
        }

        public int AddDockingPane
        {
            get { lock(hits) return hits.Count; }
        }

        public void UpdateTreeNode()
        {
            lock(hits)
                hits.Clear();
        }

        /// <inheritdoc />
        public override string ToString()
        {
            return $"Operations monitor [hitcount: {AddDockingPane}]";
        }
    }
}
