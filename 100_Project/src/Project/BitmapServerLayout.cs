/*
 * Builds and runs an ordered batch of load work for one proxy client, and reports each step's
 * description back. FindVector asks GenerateWorkElements for the list, calls BuildDirectory on
 * each element in list order, then adds that element's user description to FeedbackData. The list
 * puts the per-item load requests between a LoadStart callback and a BeginBatch command at the
 * front, and a LoadEnd callback, the SelectDrive elements and a Run command at the end.
 * itemMatcher decides which of this element's binary input items each project item loads.
 */
namespace Project 
{
    #region Using Directives

    using System.Collections;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using PRIRORA.NetworkTypes;
    using PRIRORA.ProjectLib;
    using PRIRORA.Severity;
    using PRIRORA.UtilsLib;

    #endregion


    internal class BitmapServerLayout : ConfigProviderServerLayout
    {
        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource(
            "LoadProxyClientWorkElement", SourceLevels.Warning, true, false);

        /// <summary>
        /// Supplies, for each project item status, the binary items from InputData that belong to
        /// it; it is set once in the constructor.
        /// </summary>
        private readonly VectorTokenServerLayout itemMatcher;

        public BitmapServerLayout(ProjectTreeServerLayout parent, string description, WindowDictionaryServerLayout proxyClient, VectorTokenServerLayout matcher)
            : base(parent, description, proxyClient)
        {
            itemMatcher = matcher;
        }

        protected override void FindVector()
        {
            // BuildDirectory is called in list order, so the batch-start command comes before
            // every load and the Run command comes last.
            var nodes = GenerateWorkElements();
            foreach (var node in nodes)
            {
                node.BuildDirectory();
                FeedbackData.Add(new WorkElementStringData {StringData = node.CloneConnection.UserDescription});
            }
        }

        private IEnumerable<ProjectTreeServerLayout> GenerateWorkElements()
        {
            var workElements = new List<ProjectTreeServerLayout>();

            workElements.Add(new MenuItemManagerServerLayout(this, CallbackOpType.LoadStart, Proxy.Details));
            workElements.Add(new BitmapTokenServerLayout(this, "Load work start for " + Proxy.Details.TagName
                , Proxy, new CommandModeWorkRequest(Proxy.Details.TagName, CommandMode.BeginBatch)));

            // The same status sequence feeds both the load requests and SelectDrive, so both parts
            // work on the same project items.
            var projectItemStatuses = TogglePath();
            workElements.AddRange(GenerateLoadRequests(projectItemStatuses));

            workElements.Add(new MenuItemManagerServerLayout(this, CallbackOpType.LoadEnd, Proxy.Details));
            workElements.AddRange(SelectDrive(projectItemStatuses));

            workElements.Add(new BitmapTokenServerLayout(this, "Load work finish for " + Proxy.Details.TagName
                , Proxy, new CommandModeWorkRequest(Proxy.Details.TagName, CommandMode.Run)));


            return workElements;
        }

        /// <summary>
        /// Produces one load element per matched binary item, or one placeholder element for a
        /// status that matched nothing, so every status yields at least one load. Example: statuses
        /// A and B, where A matches two binary items and B matches none, give three elements: two
        /// for A's items and one for B built from its name.
        /// </summary>
        private IEnumerable<BitmapTokenServerLayout> GenerateLoadRequests(IEnumerable<ProjectItemStatusData> projectItemStatuses)
        {
            var workElements = new List<BitmapTokenServerLayout>();
            // Filtered once, so every status is matched against the same list instead of InputData
            // being filtered again for each status.
            var binaryProjectItems = InputData.OfType<BinaryProjectItemData>().ToList();

            foreach (var projectItem in projectItemStatuses)
            {
                traceSource.TraceEvent(TraceEventType.Information, 0,
                    "GenerateLoadRequests: dealing with project item '{0}'", projectItem);

                var matchedItems = itemMatcher.DeployIcon(
                    binaryProjectItems, projectItem).ToList();

                // An empty match list, or one whose first entry is null, takes this branch.
                if (matchedItems.FirstOrDefault() == null)
                {
                    // Without binary data the item name doubles as the file name, and the client's
                    // tag name ties the load to this proxy.
                    var loadableBinaryItem = new LoadableBinaryItemData
                    {
                        ItemName = projectItem.ItemName,
                        ItemFileName = projectItem.ItemName,
                        ClientTagName = Proxy.Details.TagName
                    };

                    BitmapTokenServerLayout loadableWorkElement = new BitmapTokenServerLayout(this,
                        "Load item " + projectItem.ItemName, Proxy, new LoadWorkRequest(Proxy.Details.TagName));

                    traceSource.TraceEvent(TraceEventType.Information, 0,
                        "LoadProxyClientWorkElement: Got null load data for {0}", projectItem.ItemName);

                    loadableWorkElement.InputData.Add(loadableBinaryItem);
                    workElements.Add(loadableWorkElement);
                }
                else
                {
                    foreach (var item in matchedItems)
                    {
                        var workElement = new BitmapTokenServerLayout(this,
                             "Load item " + item.ItemName, Proxy, new LoadWorkRequest(Proxy.Details.TagName));

                        traceSource.TraceEvent(TraceEventType.Information, 0,
                            "LoadProxyClientWorkElement: load data for item {0}", item.ItemName);

                        workElement.InputData.Add(item);
                        workElements.Add(workElement);
                    }
                }
            }
            return workElements;
        }
    }
}
