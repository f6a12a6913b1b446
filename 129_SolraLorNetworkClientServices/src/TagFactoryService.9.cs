/*
 * Lets remote clients create, delete, move and sort global tags in the shared registry. Create,
 * delete and move each log an Information entry, call the registry, and on failure log a Warning
 * and return false. Sorting neither logs nor checks a result.
 */
using System;
using System.ComponentModel.Composition;
using System.ServiceModel;

using PRIRORA.SolraLor.Remote;
using PRIRORA.SolraLor.Tagging;
using PRIRORA.SolraLor.Remote.Tagging;
using PRIRORA.NetworkUtils;
using PRIRORA.RemotingFramework;
using PRIRORA.Severity;


namespace PRIRORA.SolraLor.NetworkClientServices
{
  /// <summary>
  /// PerSession gives each client session its own instance. GlobalTags resolves the registry on
  /// every access, so all sessions still act on the same registry.
  /// </summary>
  [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
  internal sealed class TagFactoryService : KeepAliveService, ITagFactoryService
  {
    [Export(typeof(IDescribesService))]
    private class Descriptor : ServiceDescriptor<TagFactoryService, ITagFactoryService> { }
    public const Int32 Version = 1;

    /// <summary>
    /// At SourceLevels.Information the Information and Warning events written below are emitted,
    /// while Verbose events would be filtered out.
    /// </summary>
    private static readonly SeverityTraceSource Trace = new SeverityTraceSource("TagFactoryService", System.Diagnostics.SourceLevels.Information);
    private GlobalTagsRegistry GlobalTags => NetManagerComponent.Instance.NetManager.GlobalTagsRegistry;




    public Int32 TagFactoryServiceVersion() => TagFactoryService.Version;
    /// <summary>
    /// Success means RegisterTag returned non-null. For example, tagName "A" with topLevel true
    /// logs: Creating global tag "A" (top level: True).
    /// </summary>
    Boolean ITagFactoryService.CreateGlobalTag(String tagName, Boolean topLevel) { var name = $"global tag \"{tagName}\" (top level: {topLevel})"; TagFactoryService.Trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, $"Creating {name}."); if (GlobalTags.RegisterTag(tagName, topLevel) != null) return true; else { TagFactoryService.Trace.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0, $"Failed to create {name}."); return false; } }
    /// <summary>
    /// Comparing with == true also treats a null result as failure if DeregisterTag returns a
    /// nullable bool.
    /// </summary>
    Boolean ITagFactoryService.DeleteGlobalTag(String tagName)                            { var name = $"global tag \"{tagName}\".";              TagFactoryService.Trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, $"Deleting {name}."); if (GlobalTags.DeregisterTag(tagName)        == true) return true; else { TagFactoryService.Trace.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0, $"Failed to delete {name}."); return false; } }
    /// <summary>
    /// index is passed unchanged to ReorderTag; this method does no range check of its own.
    /// </summary>
    Boolean ITagFactoryService.MoveGlobalTag(String tagName, Int32 index)              { var name = $"global tag \"{tagName}\" to {index}."; TagFactoryService.Trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, $"Moving {name}.");   if (GlobalTags.ReorderTag(tagName, index)  == true) return true; else { TagFactoryService.Trace.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0, $"Failed to move {name}.");   return false; } }
    /// <summary>
    /// Both flags go to SortTags unchanged, and true is returned without inspecting any outcome.
    /// </summary>
    Boolean ITagFactoryService.SortGlobalTags(Boolean sortFlag, Boolean sortOption)          { GlobalTags.SortTags(sortFlag, sortOption);                                                                                                                             return true;                                                                                                                                                                         }
  }
}
