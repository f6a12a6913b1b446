/*
 * Models an int-indexed registry resource whose Index is fixed at construction and whose explicit
 * TemplateTokenRegistryTree members do nothing of their own. AddTreeNode returns the lockCount
 * passed to the constructor, SearchActivator yields null, and the namesLength event discards every
 * subscription. Dispose and the finalizer both end in the BatchBuildSelection hook.
 */
using System;
using PRIRORA.SolraLor;

namespace PRIRORA.RoutingEngine
{
    public class RegistryLayoutRegistryTree : ResourceRegistryTree<int>, TemplateTokenRegistryTree, IDisposable
    {
        private readonly int index;
        private readonly int lockCount;

        public RegistryLayoutRegistryTree(int index, int lockCount)
        {
            this.index = index;
            this.lockCount = lockCount;
        }

        public int Index
        {
            get { return index; }
        }

        int TemplateTokenRegistryTree.AddTreeNode()
        {
            return lockCount;
        }

        ILabelsFormat TemplateTokenRegistryTree.SearchActivator
        {
            get { return null; }
        }

        event EventHandler<BitmapHelperRegistryTree> TemplateTokenRegistryTree.namesLength
        {
            add { }
            remove { }
        }

        /// <summary>
        /// Finalization for this instance of <see cref="RegistryLayoutRegistryTree"/>.
        /// </summary>
        ~RegistryLayoutRegistryTree()
        {
            // Passes false because the finalizer must not touch other managed objects, which may
            // already have been finalized.
            BatchBuildSelection(false);
        }



        /// <summary>
        /// Doesn't actually do much.
        /// </summary>
        public void Dispose()
        {
            BatchBuildSelection(true);
            // Once the hook has run with true, the finalizer is no longer needed.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Empty override point; a subclass should free managed state only when disposing is true.
        /// </summary>
        protected virtual void BatchBuildSelection(bool disposing)
        {
            
        }
    }
}
