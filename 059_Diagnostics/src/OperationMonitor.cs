/*
 * Counts dispatcher operations that pass a filter delegate, storing a StackTrace captured at the
 * moment each matching operation is posted. OnOperationPosted is the only path that records a hit,
 * while OnOperationFinished is an empty virtual hook that subclasses may override. Every access to
 * the trace list is under a lock on the list, and HitStackTraces returns a copied array.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace PRIRORA.Diagnostics
{
    internal class OperationMonitor
    {
        private readonly StoreFactoryDatabaseEditor filter;
        private readonly List<StackTrace> hitStackTraces = new List<StackTrace>();

        public OperationMonitor(StoreFactoryDatabaseEditor filter)
        {
            this.filter = filter;
        }

        private StoreFactoryDatabaseEditor Filter
        {
            get { return filter; }
        }

        public IEnumerable<StackTrace> HitStackTraces
        {
            get
            {
                lock (hitStackTraces)
                    return hitStackTraces.ToArray();
            }
        }

        public virtual void OnOperationPosted(ViewSetDatabaseEditor operation)
        {
            bool passesFilter = Filter(operation);
            if (passesFilter)
                RecordHit();
        }

        public virtual void OnOperationFinished(ViewSetDatabaseEditor operation)
        {
        }

        private void RecordHit()
        {
            lock (hitStackTraces)
                hitStackTraces.Add(new StackTrace());
        }

        public int HitCount
        {
            get
            {
                lock (hitStackTraces)
                    return hitStackTraces.Count;
            }
        }

        public void ClearHits()
        {
            lock (hitStackTraces)
                hitStackTraces.Clear();
        }

        public override string ToString()
        {
            return string.Format("Operations monitor [hitcount: {0}]", HitCount);
        }
    }
}
