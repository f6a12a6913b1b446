/*
 * Loads one proxy client by building an ordered list of child steps and running them one after
 * another, adding each step's user description to feedback. The order is: a load-start callback,
 * then a load-start command to the client, then one load request per project item. After those
 * come a load-end callback, further steps built from the same loadable entries, and finally a
 * load-end command. Items come from this step's input data matched against each loadable entry. An
 * entry with no match still gets a request carrying a placeholder item named after it.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.NetworkTypes.DirectData;
using PRIRORA.ProjectLib;
using PRIRORA.Severity;

namespace Project
{
    /// <summary>
    /// For each client supplied starts a client load operation.
    /// </summary>
    internal class TemplateResolver : ImageSettings
    {
        private static readonly SeverityTraceSource SystemEventTrace =
          new SeverityTraceSource("LoadProxyClientWorkElement", SourceLevels.Warning, true, false);

        public TemplateResolver(IconStream fillRize, string parentId, ControlManager eventDataType) : base(fillRize, parentId, eventDataType) { }

        protected override void UpdatePath()
        {
            IEnumerable<IconStream> parts = ViewPane();

            // Each step is started via IncreaseStore before its description is recorded, so an
            // exception from any step stops the remaining ones and their feedback.
            foreach (IconStream item in parts)
            {
                item.IncreaseStore();
                FeedbackData.Add(new WorkElementStringData { StringData = item.ReplaceWindow.UserDescription });
            }
        }

        private IEnumerable<IconStream> ViewPane()
        {
            List<IconStream> streams = new List<IconStream>();
            streams.Add(new DirectoryTree(this, CallbackOpType.LoadStart, Proxy.Details));
            streams.Add(new PathTree(this, "Load work start for " + Proxy.Details.TagName, Proxy, new ClientCommandModeWorkRequest(Proxy.Details.TagName, CommandMode.LoadStart)));

            // Loadable entries are computed once and shared by the per-item requests and the steps
            // after the load-end callback.
            List<ProjectItemStatusData> loadables = CleanCommand();

            streams.AddRange(DisposeStore(loadables));

            streams.Add(new DirectoryTree(this, CallbackOpType.LoadEnd, Proxy.Details));
            streams.AddRange(HideView(loadables));

            streams.Add(new PathTree(this, "Load work finish for " + Proxy.Details.TagName, Proxy, new ClientCommandModeWorkRequest(Proxy.Details.TagName, CommandMode.LoadEnd)));

            return streams;
        }

        private IEnumerable<PathTree> DisposeStore(IEnumerable<ProjectItemStatusData> assets)
        {
            List<PathTree> streams = new List<PathTree>();
            // Only ProjectItemData entries in the input are candidates; they are copied to a list
            // once for all assets.
            List<ProjectItemData> items = InputData.OfType<ProjectItemData>().ToList();

            foreach (ProjectItemStatusData asset in assets)
            {
                SystemEventTrace.TraceEvent(TraceEventType.Information, 0, "GenerateLoadRequests: dealing with project item '{0}'", asset);
                IEnumerable<ProjectItemData> candidates = SplitProcess(items, asset);
                // With no match, a placeholder item is sent so the client still receives a
                // request. For asset Mixer, the placeholder has ItemName and ItemFileName both set
                // to Mixer and carries the client's DataName.
                if (candidates.FirstOrDefault() == null)
                {
                    ProjectItemData noDataLoadLoaD = new ProjectItemData { ItemName = asset.ItemName, ItemFileName = asset.ItemName, ClientName = Proxy.Details.DataName };
                    PathTree loaD = new PathTree(this, "Load item " + asset.ItemName, Proxy, new ClientLoadWorkRequest(Proxy.Details.TagName));
                    SystemEventTrace.TraceEvent(TraceEventType.Information, 0, "LoadProxyClientWorkElement: Got null load data for {0}", asset.ItemName);
                    loaD.InputData.Add(noDataLoadLoaD);
                    streams.Add(loaD);
                }
                else
                {
                    // Several matches produce several requests, one per matching item, in the
                    // order SplitProcess yields them.
                    foreach (ProjectItemData nextData in candidates)
                    {
                        PathTree loaD = new PathTree(this, "Load item " + nextData.ItemName, Proxy, new ClientLoadWorkRequest(Proxy.Details.TagName));
                        SystemEventTrace.TraceEvent(TraceEventType.Information, 0, "LoadProxyClientWorkElement: load data for item {0}", nextData.ItemName);
                        loaD.InputData.Add(nextData);
                        streams.Add(loaD);
                    }
                }
            }
            return streams;
        }
    }
}
