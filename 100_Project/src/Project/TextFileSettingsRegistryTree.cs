/*
 * Defines two work elements for background and load work. LineInfoRegistryTree, when run, passes
 * its stored name to the server's Background.SortForm and, if Background.QuoteSymbol returns a
 * directory, records a FileModificationLogData of type urlList with the directory's path and last
 * write time, the entry type the save-finished handler searches for. TextFileSettingsRegistryTree,
 * when run, builds an ordered list of child elements for one proxy, matches each item status
 * against its binary input data, calls OrderIcon on every child in list order and records each
 * child's user description as feedback.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.Assigner;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using PRIRORA.Severity;

namespace Project
{
    internal class LineInfoRegistryTree : MenuItemQueueRegistryTree
    {
        private readonly string backgroundName;

        /// <summary>
        /// No proxy is passed to the base; the element only uses the server singleton.
        /// </summary>
        public LineInfoRegistryTree(MenuItemQueueRegistryTree parent, string description, string name) : base(parent, description, null)
        {
            backgroundName = name;
        }

        protected override void UncheckReference()
        {
            Singleton<NodeRegistryTree>.Instance.Server.Background.SortForm(backgroundName);
            var directoryInfo = Singleton<NodeRegistryTree>.Instance.Server.Background.QuoteSymbol();
            // When QuoteSymbol returns null no feedback is recorded, so the save-finished handler
            // keeps the old last save time.
            if (directoryInfo != null)
                FeedbackData.Add(new FileModificationLogData
                {
                    ModificationType = EmulatorProviderRegistryTree.urlList,
                    FsPath = directoryInfo.FullName,
                    ModificationTime = directoryInfo.LastWriteTime,
                    IsDir = true
                });
        }
    }

    internal class TextFileSettingsRegistryTree : ActionTreeRegistryTree
    {
        /// <summary>
        /// Pairs the binary items in InputData with each item status in GenerateLoadRequests.
        /// </summary>
        private readonly EmulatorLayoutRegistryTree itemMatcher;

        public TextFileSettingsRegistryTree(MenuItemQueueRegistryTree parent, string description,
            DeviceEventArgsRegistryTree proxy, EmulatorLayoutRegistryTree matcher) : base(parent, description, proxy)
        {
            itemMatcher = matcher;
        }

        private static readonly SeverityTraceSource TraceLog =
            new SeverityTraceSource("LoadProxyClientWorkElement", SourceLevels.Warning, true, false);

        protected override void UncheckReference()
        {
            var workElements = GenerateLoadWorkElements();
            foreach (var workElement in workElements)
            {
                // Children run one after another in list order, so the start and end callbacks
                // surround the per-item loads.
                workElement.OrderIcon();
                FeedbackData.Add(new WorkElementStringData {StringData = workElement.RebuildToolbar.UserDescription});
            }
        }

        /// <summary>
        /// Order: LoadStart callback, start command, per-item loads, LoadEnd callback,
        /// ExtractPlugin elements, finish command.
        /// </summary>
        private IEnumerable<MenuItemQueueRegistryTree> GenerateLoadWorkElements()
        {
            var workElementList = new List<MenuItemQueueRegistryTree>();

            workElementList.Add(new GroupTableRegistryTree(this,
                CallbackOpType.LoadStart, Proxy.Details, null));
            workElementList.Add(new ImageSettingsRegistryTree(this,
                "Load work start for " + Proxy.Details.TagName, Proxy, new CommandModeWorkRequest(
                    Proxy.Details.TagName, CommandMode.cmStart)));
            // The same status list feeds both the load requests and ExtractPlugin.
            var projectItemStatusDataList = UpdateAssembly();
            workElementList.AddRange(GenerateLoadRequests(projectItemStatusDataList));
            workElementList.Add(new GroupTableRegistryTree(this, CallbackOpType.LoadEnd,
                Proxy.Details, null));
            workElementList.AddRange(ExtractPlugin(projectItemStatusDataList));
            workElementList.Add(new ImageSettingsRegistryTree(this,
                "Load work finish for " + Proxy.Details.TagName, Proxy, new CommandModeWorkRequest(
                    Proxy.Details.TagName, CommandMode.cmFinish)));
            return workElementList;
        }

        private IEnumerable<ImageSettingsRegistryTree> GenerateLoadRequests(IEnumerable<ProjectItemStatusData> itemStatuses)
        {
            var loadElementList = new List<ImageSettingsRegistryTree>();
            // Built once so every JoinAspect call sees the same binary items.
            var list = InputData.OfType<BinaryProjectItemData>().ToList();
            foreach (var projectItemStatusData in itemStatuses)
            {
                TraceLog.TraceEvent(TraceEventType.Verbose, 0,
                    "GenerateLoadRequests: dealing with project item '{0}'", projectItemStatusData);
                var binaryProjectItemDataList =
                    itemMatcher.JoinAspect(list, projectItemStatusData).ToList();
                // With no match an element is still created with placeholder data; e.g. a status
                // for item A yields "Load item A" carrying ItemName A, ItemFileName A and the
                // proxy's tag name.
                if (binaryProjectItemDataList.FirstOrDefault() == null)
                {
                    var loadableBinaryItemData = new LoadableBinaryItemData
                    {
                        ItemName = projectItemStatusData.ItemName,
                        ItemFileName = projectItemStatusData.ItemName,
                        ClientTagName = Proxy.Details.TagName
                    };
                    var emptyLoadElement = new ImageSettingsRegistryTree(this, "Load item " + projectItemStatusData.ItemName,
                        Proxy,
                        new LoadWorkRequest(Proxy.Details.TagName));
                    TraceLog.TraceEvent(TraceEventType.Verbose, 0,
                        "LoadProxyClientWorkElement: Got null load data for {0}", projectItemStatusData.ItemName);
                    emptyLoadElement.InputData.Add(loadableBinaryItemData);
                    loadElementList.Add(emptyLoadElement);
                }
                else
                {
                    // Each matched binary item gets its own element, so a status matching two
                    // items yields two load elements.
                    foreach (var binaryProjectItemData in binaryProjectItemDataList)
                    {
                        var itemLoadElement = new ImageSettingsRegistryTree(this,
                            "Load item " + binaryProjectItemData.ItemName,
                            Proxy, new LoadWorkRequest(Proxy.Details.TagName));
                        TraceLog.TraceEvent(TraceEventType.Verbose, 0,
                            "LoadProxyClientWorkElement: load data for item {0}", binaryProjectItemData.ItemName);
                        itemLoadElement.InputData.Add(binaryProjectItemData);
                        loadElementList.Add(itemLoadElement);
                    }
                }
            }

            return loadElementList;
        }
    }
}
