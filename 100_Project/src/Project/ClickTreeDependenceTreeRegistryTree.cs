/*
 * Builds and runs sequences of work steps over proxy clients. RegistryInvokerRegistryTree creates
 * one ReferenceDictionaryRegistryTree per given client, passing itself as parent and a label
 * naming the client. Its UncheckReference then calls OrderIcon on each entry of GenerateReference
 * in turn. AddinTreeRegistryTree builds a fixed list of steps for its own proxy in
 * SplitConnection, then runs them in order and collects each step's user description into
 * FeedbackData.
 */
namespace Project
{
    using System;
    using System.Collections.Generic;
    using PRIRORA.NetworkTypes;
    using PRIRORA.ProjectLib;
    using System.Linq;

    /// <summary>
    /// Checks each given proxy client for unsaved work.
    /// </summary>
    public class RegistryInvokerRegistryTree : MenuItemQueueRegistryTree
    {
        public RegistryInvokerRegistryTree(int urlList, string cancelInitialized, IEnumerable<DeviceEventArgsRegistryTree> parentVersion)
        : base(urlList, cancelInitialized)
        {
            foreach (DeviceEventArgsRegistryTree urlClient in parentVersion)
            {
                new ReferenceDictionaryRegistryTree(this, $"Check unsaved proxy client {urlClient.Details}", urlClient);
            }
        }

        protected override void UncheckReference()
        {
            foreach (MenuItemQueueRegistryTree resultHandle in this.GenerateReference)
            {
                resultHandle.OrderIcon();
            }
        }
    }

    /// <summary>
    /// op constituent part
    /// </summary>
    class AddinTreeRegistryTree : ActionTreeRegistryTree
    {
        /// <summary>
        /// This chooses the mode: equal to ProcessProviderRegistryTree.cancelInitialized selects
        /// the analysis events plus the ExtractPlugin steps, and any other value selects the scale
        /// events.
        /// </summary>
        readonly ProcessProviderRegistryTree rootValues;

        public AddinTreeRegistryTree(MenuItemQueueRegistryTree urlList, string cancelInitialized, DeviceEventArgsRegistryTree parentVersion, ProcessProviderRegistryTree childUrl)
        : base(urlList, cancelInitialized, parentVersion)
        {
            this.rootValues = childUrl;
        }

        protected override void UncheckReference()
        {
            // The whole step list is built before any step runs.
            var ids = this.SplitConnection();
            foreach (MenuItemQueueRegistryTree id in ids)
            {
                id.OrderIcon();
                // One feedback entry is added per step, in run order, after that step's OrderIcon
                // call returns.
                this.FeedbackData.Add(new WorkElementStringData()
                {
                    StringData = id.RebuildToolbar.UserDescription
                });
            }
        }

        /// <summary>
        /// The order is start event, clear-mode request, one clear request per item, finish event,
        /// then the ExtractPlugin steps in analysis mode only, and last the normal-mode request.
        /// For example, in analysis mode with two items the list holds AnalysisStarted, Clear mode,
        /// two item clears, AnalysisFinished, the ExtractPlugin steps and Normal mode.
        /// </summary>
        IEnumerable<MenuItemQueueRegistryTree> SplitConnection()
        {
            var result = new List<MenuItemQueueRegistryTree>();
            var analyzeValue = this.rootValues == ProcessProviderRegistryTree.cancelInitialized ?
            CallbackOpType.AnalysisStarted :
            CallbackOpType.ScaleStarted;
            result.Add(new GroupTableRegistryTree(this, analyzeValue, this.Proxy.Details));

            result.Add(new ImageSettingsRegistryTree(
                this, $"Clear work start for {this.Proxy.Details.TagName}",
                this.Proxy,
                new CommandModeWorkRequest(this.Proxy.Details.TagName, CommandMode.Clear)));
            var selectCtxValues = this.UpdateAssembly();
            selectCtxValues.Reverse();
            result.AddRange(this.ViewAction(selectCtxValues));

            analyzeValue = this.rootValues == ProcessProviderRegistryTree.cancelInitialized ?
            CallbackOpType.AnalysisFinished :
            CallbackOpType.ScaleFinished;
            result.Add(new GroupTableRegistryTree(this, analyzeValue, this.Proxy.Details));
            if (this.rootValues == ProcessProviderRegistryTree.cancelInitialized)
            {
                result.AddRange(this.ExtractPlugin(selectCtxValues));
            }
            result.Add(new ImageSettingsRegistryTree(
                this, $"Clear work finish for {this.Proxy.Details.TagName}",
                this.Proxy,
                new CommandModeWorkRequest(this.Proxy.Details.TagName, CommandMode.Normal)));
            return result;
        }

        /// <summary>
        /// ToList creates the requests once, so every enumeration of the result sees the same step
        /// objects.
        /// </summary>
        IEnumerable<ImageSettingsRegistryTree> ViewAction(IEnumerable<ProjectItemStatusData> urlList) =>
        urlList.Select(selectCtxValues => new ImageSettingsRegistryTree(
        this, $"Clear item {selectCtxValues.ItemName}", this.Proxy,
        new ClearWorkRequest(selectCtxValues.ItemName, this.Proxy.Details.TagName))).ToList();
    }
}
