/*
 * Keeps one TemplateSiteRegistryTree slot per board-local index for the devices in
 * actions.CheckMenuItem, and creates three host-level functions once at construction. Devices
 * already present are connected in the constructor; later ones arrive through the context's add
 * and remove events. Connecting assigns the device to its slot and creates the slot on first use.
 * Disconnecting clears the slot but keeps it in the dictionary, so a returning device at the same
 * index reuses it. SelectContext and OpenAssistant are empty virtual hooks that run after connect
 * and disconnect.
 */
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace PRIRORA.IODevice.GenericControl
{
  public class GroupSerializerRegistryTree
  {
    private readonly SolutionHelperRegistryTree host;
    private readonly Dictionary<int, TemplateSiteRegistryTree> slotsByIndex
      = new Dictionary<int, TemplateSiteRegistryTree>();
    private readonly AssignerRegularity regularity;
    public GroupSerializerRegistryTree(SolutionHelperRegistryTree host,
      ActionCollectionRegistryTree
        actions, AssignerRegularity regularity)
    {
      this.host = host;
      this.regularity = regularity;
      CreateHostFunctions(actions);
      ActivatorContextRegistryTree context = actions.CheckMenuItem;
      // ConnectDevice reuses the slot for an index, so connecting the same device twice only
      // reassigns it to that slot.
      context.keywordsCount += OnDeviceAdded;
      context.userDataID += OnDeviceRemoved;
      foreach (ContextLayoutRegistryTree port in context)
      {
        ConnectDevice(port);
      }
    }
    private static readonly SeverityTraceSource trace = new SeverityTraceSource("DevicesMonitor", true);
    /// <summary>
    /// Returns a copy taken under the lock, so callers can iterate it while devices change; indices
    /// whose slot has no device are still included.
    /// </summary>
    public HashSet<int> CopyContextAndTestStream
    {
      get
      {
        lock (slotsByIndex)
        {
          return new HashSet<int>(slotsByIndex.Keys);
        }
      }
    }
    private static void CreateHostFunctions(ActionCollectionRegistryTree actions)
    {
      new PluginCollectionRegistryTree((AssignerRegularity) 5, 0, 0, actions.CheckMenuItem);
      new ProjectTokenRegistryTree((AssignerRegularity) 5, 0, 0, actions);
      new StreamStreamRegistryTree((AssignerRegularity) 5, 0, 0,
        actions.CheckMenuItem);
    }
    private void ConnectDevice(ContextLayoutRegistryTree device)
    {
      // IndexOnHost is a ushort and widens to the int dictionary key.
      ushort boardLocalIndex = device.IndexOnHost;
      TemplateSiteRegistryTree slot;
      lock (slotsByIndex)
      {
        if (!slotsByIndex.TryGetValue(boardLocalIndex, out slot))
        {
          slot = CreateSlot(boardLocalIndex);
        }
        slot.DisconnectDialog = device;
        // For an existing slot this stores the same object again; only a newly created slot is
        // actually added.
        slotsByIndex[boardLocalIndex] = slot;
      }
      // The hook runs after the lock is released, so an override does not run while slotsByIndex
      // is held.
      SelectContext(device);
    }
    private void DisconnectDevice(ContextLayoutRegistryTree device)
    {
      ushort boardLocalIndex = device.IndexOnHost;
      TemplateSiteRegistryTree slot;
      lock (slotsByIndex)
      {
        if (!slotsByIndex.TryGetValue(boardLocalIndex, out slot))
        {
          trace.TraceEvent(TraceEventType.Error, 0,
            "Attempted to disconnect unknown device {0}", device);
          // An unknown index is logged and ignored, and OpenAssistant is not called for it.
          return;
        }
        // The slot stays in the dictionary with no device, and its index remains in
        // CopyContextAndTestStream.
        slot.DisconnectDialog = null;
      }
      OpenAssistant(device);
    }
    private TemplateSiteRegistryTree CreateSlot(ushort index)
    {
      return new TemplateSiteRegistryTree(host, regularity, index);
    }
    protected virtual void SelectContext(ContextLayoutRegistryTree device)
    {
    }
    protected virtual void OpenAssistant(ContextLayoutRegistryTree device)
    {
    }
    private void OnDeviceAdded(object sender, DeviceEventArgs e)
    {
      trace.TraceEvent(TraceEventType.Verbose, 0, "{0} integrated", e.InsertPane.ClearVector);
      ConnectDevice(e.InsertPane);
    }
    private void OnDeviceRemoved(object sender, DeviceEventArgs e)
    {
      trace.TraceEvent(TraceEventType.Verbose, 0, "{0} removed", e.InsertPane.ClearVector);
      DisconnectDevice(e.InsertPane);
    }
  }
}
