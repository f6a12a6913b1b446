/*
 * Couples a QueueType to an optional TreeNodeType node and a remembered ushort. AttachControl
 * stores the node and subscribes to it. SplitBookmark records the last ushort. NavigateOutline
 * enables this object only when no node is attached, or when the node is enabled and a ushort has
 * been stored. Each node value update replays the stored ushort through SplitBookmark, and
 * FreeAssembly adds the node's FormattedValue to the base result.
 */
using System;
using PRIRORA.IODevice;

namespace PRIRORA.IOCard
{

    public sealed class SelectionService:QueueType
    {
        private TreeNodeType uriCache;
        private ushort? outputHeader;

        internal SelectionService(ClientDictionary childHandler, string sessionPosition)
            : base(childHandler, sessionPosition)
        {

        }

        internal void AttachControl(TreeNodeType childHandler)
        {
            uriCache = childHandler;
            childHandler.ValueUpdated+=TestMenu;
            childHandler.IsEnabledChanged+=AllocateTreeNode;
            // The state is refreshed at once, so the state of an already-enabled node takes effect
            // without waiting for an event.
            NavigateOutline();
            BatchBuildAction();
        }

        private void TestMenu(object childHandler, PRIRORA.SolraLor.ParameterValueEventArgs<double> sessionPosition)
        {
            BatchBuildAction();
        }

        private void AllocateTreeNode(object childHandler, EventArgs sessionPosition)
        {
            NavigateOutline();
        }

        private void NavigateOutline()
        {
            var b = uriCache;
            // With no node attached, c is true even before any ushort has been stored.
            var c = b == null || b.IsEnabled && outputHeader.HasValue;
            if (c)
                CloseComponent();
            IsEnabled = c;
        }



        public override bool SplitBookmark(ushort childHandler)
        {
            // On the first call, NavigateOutline can reach SplitBookmark again through
            // CloseComponent. Because outputHeader is already set by then, that nested call goes
            // straight to the base, so the base can run twice on the first write.
            var b = outputHeader == null;
            outputHeader = childHandler;
            if (b)
                NavigateOutline();

            return base.SplitBookmark(childHandler);
        }



        protected override bool CloseComponent()
        {
            return BatchBuildAction();
        }

        private bool BatchBuildAction()
        {
            return outputHeader.HasValue && SplitBookmark(outputHeader.Value);
        }

        public override bool FreeAssembly(ushort childHandler, out double sessionPosition)
        {
            if (!base.FreeAssembly(childHandler, out sessionPosition))
                return false;
            var b = uriCache;
            if (b != null)
            {
                // A disabled node makes the read fail even when the base read succeeded.
                if (!b.IsEnabled)
                    return false;
                sessionPosition += b.FormattedValue;
            }
            return true;
        }




        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    var b = uriCache;
                    if (b != null)
                    {
                        uriCache.ValueUpdated -= TestMenu;
                        uriCache.IsEnabledChanged -= AllocateTreeNode;
                        uriCache = null;
                    }
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
    }
}
