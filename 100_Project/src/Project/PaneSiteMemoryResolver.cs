/*
 * Loads one proxy client from data supplied as input. CreateLoadWork builds a fixed sequence of
 * elements, and DoTheWork runs them one by one, recording each element's user description as
 * feedback. The sequence is a load-start callback, then switching the client to load mode and
 * interactive GC mode, then one load request per item and a load-end callback. It ends with one
 * wait per item for load completion, then low-latency GC mode and run mode.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using PRIRORA.Severity;
using PRIRORA.RalneRen.SettingsViewer;
using PRIRORA.UtilsLib;

namespace Project
{
   internal class PaneSiteMemoryResolver : ActivatorListMemoryResolver
   {
      private readonly DockingPaneFactoryMemoryResolver dataHandler;

      public PaneSiteMemoryResolver(WorkElement parent, string description,
                                 ProxyClient proxy,
                                 DockingPaneFactoryMemoryResolver handler)
         : base(parent, description, proxy)
      {
         dataHandler = handler;
      }

      private static readonly SeverityTraceSource trace =
         new SeverityTraceSource("LoadProxyClientWorkElement", SourceLevels.Warning);

      protected override void DoTheWork()
      {
         foreach ( WorkElement work in CreateLoadWork() )
         {
            work.Run();
            FeedbackData.Add(new WorkElementStringData { StringData = work.Info.UserDescription });
         }
      }

      private IEnumerable<WorkElement> CreateLoadWork()
      {
         List<WorkElement> work = new List<WorkElement>
                                 {
                                    new PageSettingsMemoryResolver(this, CallbackOpType.LoadStart, Proxy.Details),
                                    new ClientWorkElement(this, Proxy, new CommandModeWorkRequest(Proxy.Details.TagName, CommandMode.Load)),
                                    new ClientWorkElement(this, Proxy, new SetInteractiveGcModeWorkRequest())
                                 };

         // The item status is queried here, while the list is being built, so it is fetched before
         // any element in the list has run, including the load-start callback.
         List<ProjectItemStatusData> items = OpenPage();
         work.AddRange(CreateLoadRequests(items));
         work.Add(new PageSettingsMemoryResolver(this, CallbackOpType.LoadEnd, Proxy.Details));
         // The same item list drives both the load requests and the completion waits, so each item
         // is waited on once, after the load-end callback has run.
         work.AddRange(SaveDrive(items));
         work.Add(new ClientWorkElement(this, Proxy, new SetLowLatencyGcModeWorkRequest(Proxy.Details.TagName)));
         work.Add(new ClientWorkElement(this, Proxy, new CommandModeWorkRequest(Proxy.Details.TagName, CommandMode.Run)));
         return work;
      }

      private IEnumerable<ClientWorkElement> CreateLoadRequests(IEnumerable<ProjectItemStatusData> items)
      {
         List<ClientWorkElement> requests = new List<ClientWorkElement>();
         List<BinaryProjectItemData> inputItems = InputData.OfType<BinaryProjectItemData>().ToList();

         foreach ( ProjectItemStatusData item in items )
         {
            trace.TraceEvent(TraceEventType.Information, 0,
                                 "GenerateLoadRequests: dealing with project item '{0}'", item);
            // The handler picks, from all binary items in this element's input, the data to load
            // for this status item, and it may return several.
            List<BinaryProjectItemData> loadData = dataHandler.LoadEditor(inputItems, item).ToList();

            // An empty result, or one whose first entry is null, still produces one load request
            // for the item. That request carries placeholder data whose item name and file name
            // are both the status item's name.
            if ( loadData.FirstOrDefault() == null )
            {
               LoadableBinaryItemData emptyData = new LoadableBinaryItemData
               {
                   ItemName = item.ItemName,
                   ItemFileName = item.ItemName,
                   ClientTagName = Proxy.Details.TagName
               };

               ClientWorkElement request = new ClientWorkElement(this, Proxy, new LoadWorkRequest(Proxy.Details.TagName, item.ItemName));
               trace.TraceEvent(TraceEventType.Information, 0, "LoadProxyClientWorkElement: Got null load data for {0}",
                                    item.ItemName);
               request.InputData.Add(emptyData);
               requests.Add(request);
            }
            else
            {
               // Each returned data item gets its own request named after that data. For example,
               // two items returned for one status item give two load requests.
               foreach ( BinaryProjectItemData data in loadData )
               {
                  ClientWorkElement request = new ClientWorkElement(this, Proxy, new LoadWorkRequest(Proxy.Details.TagName, data.ItemName));
                  trace.TraceEvent(TraceEventType.Information, 0,
                                       "LoadProxyClientWorkElement: load data for item {0}", data.ItemName);
                  request.InputData.Add(data);
                  requests.Add(request);
               }
            }
         }
         return requests;
      }
   }
}
