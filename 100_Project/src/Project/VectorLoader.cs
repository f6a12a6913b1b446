/*
 * Clears one proxy client's data by building a fixed sequence of child work elements.
 * ToggleAssistant runs them in order and records each element's user description as feedback.
 */
#region Using directives

using System.Collections.Generic;
using System.Linq;

using PRIRORA.NetworkTypes.DirectData;
using PRIRORA.ProjectLib;

#endregion

namespace Project
{
    internal class VectorLoader : StreamSet {
        /// <summary>
        /// TreeNodeEditor.sessionPosition selects the clearing callbacks plus the DeleteMemory
        /// step; any other value selects the deleting callbacks.
        /// </summary>
        private readonly TreeNodeEditor clearMode;

        #region Constructor
        public VectorLoader(FileSerializer parent, string description, ImageQueue proxyClient,
            TreeNodeEditor clearMode)
            : base(parent, description, proxyClient) {
            this.clearMode = clearMode;
        }
        #endregion

        #region ProjectHandler
        /// <summary>
        ///     Create and invoke the clear work elements for the proxy client
        /// </summary>
        protected override void ToggleAssistant() {
            var workElements = CreateClearWorkElements();

            // An exception from one element ends the loop, so later elements neither run nor get a
            // feedback entry.
            foreach (var workElement in workElements) {
                workElement.UpdateMethod();
                FeedbackData.Add(
                    new WorkElementStringData {
                        StringData = workElement.DisableStub.UserDescription
                    });
            }
        }

        private IEnumerable<FileSerializer> CreateClearWorkElements() {
            var workElements = new List<FileSerializer>();
            // The order is: before callback, StartWork, one clear per item, after callback,
            // DeleteMemory elements in clearing mode, then FinishWork. For example, two items
            // outside clearing mode give six elements.
            var callbackType = clearMode == TreeNodeEditor.sessionPosition ? CallbackOpType.BeforeClearingData : CallbackOpType.BeforeDeletingData;

            workElements.Add(new ToolbarTree(this, callbackType, Proxy.Details));

            workElements.Add(new LineSite(this, @"Clear work start for " + Proxy.Details.TagName, Proxy,
                        new ClientCommandModeWorkRequest(Proxy.Details.TagName, CommandMode.StartWork)));

            // The same clearRequests object feeds both the per-item clear elements and
            // DeleteMemory.
            var clearRequests = ClearPane();

            clearRequests.Reverse();
            workElements.AddRange(CreateClearItemWorkElements(clearRequests));

            callbackType = clearMode == TreeNodeEditor.sessionPosition ? CallbackOpType.AfterClearingData : CallbackOpType.AfterDeletingData;
            workElements.Add(new ToolbarTree(this, callbackType, Proxy.Details));

            if (clearMode == TreeNodeEditor.sessionPosition)
                workElements.AddRange(DeleteMemory(clearRequests));
            workElements.Add(new LineSite(this, @"Clear work finish for " + Proxy.Details.TagName, Proxy,
                        new ClientCommandModeWorkRequest(Proxy.Details.TagName, CommandMode.FinishWork)));
            return workElements;
        }

        private IEnumerable<LineSite> CreateClearItemWorkElements(IEnumerable<ProjectItemStatusData> items) {
            // ToList creates every LineSite here rather than lazily.
            return items.Select(CreateClearItemWorkElement).ToList();
        }

        /// <summary>
        /// LineSite prefixes the tag name, so item "A" on tag "Client0" is described as
        /// "Client0:Clear item A".
        /// </summary>
        private LineSite CreateClearItemWorkElement(ProjectItemStatusData item) {
            return new LineSite(this, @"Clear item " + item.ItemName, Proxy,
                new ClientClearWorkRequest(item.ItemName, Proxy.Details.TagName));
        }
        #endregion
    }
}
