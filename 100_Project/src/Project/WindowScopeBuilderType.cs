/*
 * Builds and runs a clear sequence for the proxy client: clear start and end disk serializer
 * callbacks around a clear transaction, with one clear request per item returned by
 * ClosePartition. The wait behaviour picks the synchronous or async callback types and whether XML
 * files are unregistered; elements run in list order and only their descriptions are kept as
 * feedback.
 */
namespace Project
{
  using System.Collections.Generic;
  using System.Linq;
  using PRIRORA.NetworkTypes;
  using PRIRORA.ProjectLib;
  internal class WindowScopeBuilderType : PageScopeBuilderType
  {
    private readonly ClearWaitBehaviour
      waitBehaviour;

    public WindowScopeBuilderType(WorkElement parent, string description, ProxyClient proxyClient, ClearWaitBehaviour behaviour)
      : base(parent, description, proxyClient)
    {
      waitBehaviour = behaviour;
    }

    protected override void DoTheWork()
    {
      IEnumerable<WorkElement> elements = BuildWorkElements();
      foreach (WorkElement w in elements)
      {
        w.Run();
        this.FeedbackData.Add(new WorkElementStringData { StringData = w.Info.UserDescription });
      }
    }

    private IEnumerable<WorkElement> BuildWorkElements()
    {
      List<WorkElement> elements = new List<WorkElement>();
      // WaitForAsyncTasks gives ClearStart; any other value gives ClearAsyncStart, and the same
      // choice is made for the end callback.
      CallbackOpType opType = (waitBehaviour == ClearWaitBehaviour.WaitForAsyncTasks ? CallbackOpType.ClearStart : CallbackOpType.ClearAsyncStart);
      elements.Add(new DiskSerializerBuilderType(this, opType, Proxy.Details));
      elements.Add(new ClientWorkElement(this, "Clear work start for " + Proxy.Details.TagName, Proxy, new CommandModeWorkRequest(Proxy.Details.TagName, CommandMode.StartClearTransaction)));
      // ClosePartition runs immediately while the list is built, before the start callback element
      // runs; reversing in place makes items clear last-first, and UnregisterXmlFile later gets
      // the same reversed list.
      List<ProjectItemStatusData> items = ClosePartition();
      items.Reverse();
      elements.AddRange(CreateClearElements(items));
      opType = (waitBehaviour == ClearWaitBehaviour.WaitForAsyncTasks ? CallbackOpType.ClearEnd : CallbackOpType.ClearAsyncEnd);
      elements.Add(new DiskSerializerBuilderType(this, opType, Proxy.Details));
      // Unregistration is queued only when waiting for async tasks, between the end callback and
      // the transaction end.
      if (waitBehaviour == ClearWaitBehaviour.WaitForAsyncTasks)
      {
        elements.AddRange(UnregisterXmlFile(items));
      }
      elements.Add(new ClientWorkElement(this, "Clear work finish for " + Proxy.Details.TagName, Proxy, new CommandModeWorkRequest(Proxy.Details.TagName, CommandMode.EndTransaction)));
      return elements;
    }

    private IEnumerable<ClientWorkElement> CreateClearElements(IEnumerable<ProjectItemStatusData> items)
    {
      // ToList creates each clear element once, so the returned sequence is not re-evaluated.
      return items.Select(CreateClearElement).ToList();
    }

    private ClientWorkElement CreateClearElement(ProjectItemStatusData item)
    {
      return new ClientWorkElement(this, "Clear item " + item.ItemName, Proxy, new ClearWorkRequest(item.ItemName, Proxy.Details.TagName));
    }
  }
}
