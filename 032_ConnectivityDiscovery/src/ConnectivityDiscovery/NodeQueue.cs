/*
 * Holds the current FileCollection mode and an active-connection flag for derived mode switchers,
 * and calls an optional delegate each time either one is set.
 */
using PRIRORA.UtilsLib;

namespace PRIRORA.ConnectivityDiscoveryLib
{
    public abstract class NodeQueue
    {
        private FileCollection mode;
        private bool activeConnection;

        public delegate void PageList(bool active);
        public PageList uriHandle;
        public delegate void PluginAttribute(FileCollection mode);
        public PluginAttribute sessionCache;

        public abstract void GenerateReference(FileCollection mode);

        protected NodeQueue()
        {
            // Each new instance is passed to Singleton<AssistantScope>.Instance.HidePage before
            // any derived constructor runs.
            Singleton<AssistantScope>.Instance.HidePage(this);
        }

        public FileCollection CleanDockingPane
        {
            get
            {
                return mode;
            }
            // The callback runs on every assignment, even when the value is unchanged. Its
            // exceptions are written to the console, so the assignment still completes.
            protected set 
            {
                mode = value;

                try
                {
                    // Copying the delegate to a local before the null check stops another thread
                    // from clearing it between the check and the call.
                    PluginAttribute d = sessionCache;

                    if (d != null)
                    {
                        d(mode);
                    }
                }
                catch (System.Exception e)
                {
                    System.Console.WriteLine("ConnectivitySetter: exception when running Mode callback {0}", e);
                }
            }
        }

        public bool SplitFunction
        {
            get
            {
                return activeConnection;
            }
            // Same pattern as CleanDockingPane, but it calls uriHandle with the new flag.
            protected set 
            {
                activeConnection = value;

                try
                {
                    PageList d = uriHandle;

                    if (d != null)
                    {
                        d(activeConnection);
                    }
                }
                catch (System.Exception e)
                {
                    System.Console.WriteLine("ConnectivitySetter: exception when running ActiveConnection callback {0}", e);
                }
            }
        }
    }
}
