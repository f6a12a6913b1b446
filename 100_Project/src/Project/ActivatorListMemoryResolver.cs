/*
 * Base for work elements bound to one proxy client. It asks that client for the status of its
 * project items and builds follow-up elements that wait for each item to finish loading.
 * Subclasses call OpenPage to get the item list, which leaves out items of type Showfile. They
 * then pass that list to SaveDrive, which only constructs the wait elements; running them is left
 * to the caller.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using ProjectLib = PRIRORA.ProjectLib;

namespace Project
{
   internal abstract class ActivatorListMemoryResolver : ProjectLib.WorkElement
   {
      private ProxyClient proxy;

      protected ActivatorListMemoryResolver(WorkElement parent, string description, ProxyClient proxyClient)
         : base(parent, description)
      {
         Proxy = proxyClient;
      }

      protected ProxyClient Proxy
      {
         get
         {
            return proxy;
         }
         set
         {
            proxy = value;
         }
      }

      protected IEnumerable<ClientWorkElement> SaveDrive(IEnumerable<ProjectItemStatusData> items)
      {
         List<ClientWorkElement> requests = new List<ClientWorkElement>();

         foreach ( ProjectItemStatusData item in items )
         {
            // Each wait element is keyed by the item's name and this proxy's tag name, and none of
            // them is run here.
            WaitForLoadCompletionWorkRequest request = new WaitForLoadCompletionWorkRequest(item.ItemName, Proxy.Details.TagName);
            requests.Add(new ClientWorkElement(this, Proxy, request));
         }
         return requests;
      }

      protected List<ProjectItemStatusData> OpenPage()
      {
         ClientWorkElement statusWork =  new ClientWorkElement(this, Proxy, new GetItemsStatusWorkRequest(Proxy.Details.TagName, ItemsGetMode.NoMergeRequests));
         statusWork.Run();
         return statusWork.OutputData.OfType<ProjectItemStatusData>().Where(item => item.ItemType != ProjectItemType.Showfile).ToList();
      }
   }
}
