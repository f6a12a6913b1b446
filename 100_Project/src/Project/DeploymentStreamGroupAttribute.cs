/*
 * Loads one proxy client's project items by building an ordered list of client work steps and
 * running them one by one. The first steps send the load start callback and switch the client into
 * loading command mode and interactive GC mode. The last steps switch it back to low latency GC
 * and normal mode. In between come one load request per matched input item, the load end callback,
 * and one wait-for-completion step per item the client reports. Each finished step's user
 * description is added to the feedback.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.ProjectLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace Project
{
    internal class DeploymentStreamGroupAttribute : FunctionManagerGroupAttribute
    {
        private readonly IconFactoryGroupAttribute itemSelector;
        public DeploymentStreamGroupAttribute(WorkElement parent, string description,
            ProxyClient proxy, IconFactoryGroupAttribute selector)
            : base(parent, description, proxy)
        {
            itemSelector = selector;
        }


        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("LoadProxyClientWorkElement", SourceLevels.Warning);
        protected override void DoTheWork()
        {
            // BuildWorkElements returns a complete list, so the item status query inside it runs
            // before the first built step, the load start callback.
            foreach (WorkElement t in BuildWorkElements())
            {
                t.Run();
                FeedbackData.Add(new WorkElementStringData
                {
                    StringData = t.Info.UserDescription
                });
            }
        }


        private IEnumerable<WorkElement> BuildWorkElements()
        {
            List<WorkElement> elements = new List<WorkElement>()
            {
                new MenuItemScopeGroupAttribute(this, CallbackOpType.LoadStart, Proxy.Details),
                new ClientWorkElement( this,Proxy,new CommandModeWorkRequest(Proxy.Details.TagName,CommandMode.Loading)),
                new ClientWorkElement( this,Proxy,new SetInteractiveGcModeWorkRequest()),
            };
            // Item statuses are fetched here, synchronously, and the same list drives both the
            // load requests and the waits. Item A with two matching inputs and item B with none
            // give 3 load requests and 2 waits, 11 steps in total.
            var items = ProcessMethod();
            elements.AddRange(CreateLoadRequests(items));
            elements.Add(new MenuItemScopeGroupAttribute( this,CallbackOpType.LoadEnd,Proxy.Details));
            elements.AddRange(ReplaceAspect(items));
            elements.Add(new ClientWorkElement( this,Proxy,new SetLowLatencyGcModeWorkRequest(Proxy.Details.TagName)));
            elements.Add(new ClientWorkElement( this,Proxy,new CommandModeWorkRequest(Proxy.Details.TagName,CommandMode.Normal)));
            return elements;
        }

        private IEnumerable<ClientWorkElement> CreateLoadRequests(IEnumerable<ProjectItemStatusData> items)
        {
            List<ClientWorkElement> requests = new List<ClientWorkElement>();
            var inputItems = InputData.OfType<BinaryProjectItemData>().ToList();
            foreach (ProjectItemStatusData item in items)
            {
                traceSource.TraceEvent(TraceEventType.Information, 0, "GenerateLoadRequests: dealing with project item '{0}'", item);
                var matches = itemSelector.AttachConnection(inputItems, item).ToList();
                // No selected input for this item, which also covers a null first match. A load
                // request is still issued, carrying a placeholder that uses the item name as both
                // name and file name.
                if (matches.FirstOrDefault() == null)
                {
                    var loadable = new LoadableBinaryItemData
                    {
                        ItemName = item.ItemName,
                        ItemFileName = item.ItemName,
                        ClientTagName = Proxy.Details.TagName
                    };
                    ClientWorkElement request = new ClientWorkElement(this, Proxy, new LoadWorkRequest(Proxy.Details.TagName, item.ItemName));
                    traceSource.TraceEvent(TraceEventType.Information, 0, "LoadProxyClientWorkElement: Got null load data for {0}", item.ItemName);
                    request.InputData.Add(loadable);
                    requests.Add(request);
                    continue;
                }

                // Otherwise each match gets its own load request named after the match, not the
                // status item.
                foreach (BinaryProjectItemData match in matches)
                {
                    ClientWorkElement request = new ClientWorkElement( this,Proxy, new LoadWorkRequest(Proxy.Details.TagName, match.ItemName));
                    traceSource.TraceEvent( TraceEventType.Information,0, "LoadProxyClientWorkElement: load data for item {0}", match.ItemName);
                    request.InputData.Add(match);
                    requests.Add(request);
                }
            }
            return requests;
        }
    }
}
