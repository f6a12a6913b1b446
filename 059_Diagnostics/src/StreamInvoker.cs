/*
 * A monitor that pairs a ComponentSite with a list of StackTrace captures. CheckPartition captures
 * the current stack whenever the site's Invoke returns true for a BuilderSettings. The list can be
 * read as a copy, counted or cleared, each under a lock on the list. DeployAddin is virtual with
 * an empty body here.
 */
using System.Collections.Generic;
using System.Diagnostics;

namespace PRIRORA.Diagnostics
{
    internal class StreamInvoker
    {
        private readonly ComponentSite previousMessage;
        private readonly List<StackTrace> wrapperList = new List<StackTrace>();

        public StreamInvoker(ComponentSite currentFilter)
        {
            previousMessage = currentFilter;
        }

        private ComponentSite CopyComponent => previousMessage;

        public IEnumerable<StackTrace> ToggleImage
        {
            get
            {
                lock (wrapperList)
                {
                    // Returns a copy, so callers can enumerate it while other threads add traces.
                    return wrapperList.ToArray();
                }
            }
        }

        public virtual void CheckPartition(BuilderSettings currentFilter)
        {
            // Only a true result from Invoke records a trace, and new StackTrace captures the
            // stack of the thread that called CheckPartition.
            if (!CopyComponent.Invoke(currentFilter))
            {
                return;
            }
            SelectDomain();
        }

        public virtual void DeployAddin(BuilderSettings currentFilter)
        {
        }

        private void SelectDomain()
        {
            lock (wrapperList)
            {
                wrapperList.Add(new StackTrace());
            }
        }

        public int TestNetwork
        {
            get
            {
                lock (wrapperList)
                {
                    return wrapperList.Count;
                }
            }
        }

        public void UnregisterResource()
        {
            lock (wrapperList)
            {
                wrapperList.Clear();
            }
        }

        public override string ToString()
        {
            // The hit count equals the number of stored traces, so it returns to 0 after
            // UnregisterResource.
            return string.Format("Operations monitor [hitcount: {0}]", TestNetwork);
        }
    }
}
