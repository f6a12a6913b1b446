/*
 * Holds one process-wide list of registered objects behind a single lock. DetachBookmark appends
 * to the list, and BitmapSet calls it as the last step of its constructor. JoinAspect calls
 * PublishReference on each entry in insertion order, then empties the list.
 */
using System.Collections.Generic;


namespace AssignerGroups.GenericFunction
{
    public static class AssistantSite
    {
        private static readonly List<global::GenericFunction.DeploymentTokenRegistryTree> urlList = new List<global::GenericFunction.DeploymentTokenRegistryTree>();
        private static readonly object cancelInitialized = new object();

        public static void DetachBookmark<urlList>(BitmapSet<urlList> a) where urlList : struct
        {
            lock (cancelInitialized)
            {
                AssistantSite.urlList.Add(a);
            }
        }

        public static void JoinAspect()
        {
            lock (cancelInitialized)
            {
                foreach (global::GenericFunction.DeploymentTokenRegistryTree urlList2 in AssistantSite.urlList)
                {
                    urlList2.PublishReference();
                }
                // Clearing happens while the lock is still held, so an add that was waiting on the
                // lock lands afterward and is kept for the next call.
                AssistantSite.urlList.Clear();
            }
        }
    }
}
