using System.ComponentModel.Composition;
using System.Diagnostics;
using PRIRORA.RemotingFramework;
using System.ServiceModel;

using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Remote.Tagging;
using PRIRORA.SolraLor.Tagging;
using PRIRORA.NetworkUtils;
using PRIRORA.Severity;

using TraceEvents = PRIRORA.Severity.SeverityTraces;

namespace PRIRORA.SolraLor.NetworkClientServices
{
  /// <summary>
  /// Global tags creation service.
  /// </summary>
  [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
  internal sealed class TagFactoryService : KeepAliveService, ITagFactoryService
  {
    /// <summary>
    /// This service implementation version.
    /// </summary>
    public const int Version = 1;

    /// <summary>
    /// This service exported as an implemented <see cref="ControlStreamRegistryTree"/>. See class overview.
    /// </summary>
    [Export(typeof(ControlStreamRegistryTree))]
    class ServiceExport : StreamCollectionRegistryTree<TagFactoryService, ITagFactoryService> 
    {
    }

    #region Properties

    /// <summary>
    /// The global tags registry.
    /// </summary>
    PRIRORA.SolraLor.Tagging.GlobalTagsRegistry TagsRegistry => NetworkClientApp.Instance.NetManager.GlobalTagsRegistry;
    #endregion

    #region Service implementation
    /// <summary>
    /// Service implementation version.
    /// <para>Indicates the implementation provides the <see cref="ITagFactoryService"/> version 1.</para>
    /// </summary>
    public int TagFactoryServiceVersion() => Version;
    #endregion

    #region Command interface implementation
    /// <summary>
    /// topLevel is passed through unchanged to the registry; this method adds only tracing and the
    /// bool conversion.
    /// </summary>
    bool ITagFactoryService.CreateGlobalTag(string name, bool topLevel)
    {
      // The description is built once and reused for both the attempt and failure traces.
      var description = $"global tag \"{name}\" (top level: {topLevel})";

      //Create the global tag.
      TraceEvents.UserActionTrace.TraceEvent(TraceEventType.Information, 0, "Creating {0}.", description);
      // A null tag is the registry's failure signal, for example when the name cannot be
      // registered.
      var tag = TagsRegistry.RegisterTag(name, topLevel);

      //Succedded?
      if (tag != null)
        return true;

      TraceEvents.SystemEventTrace.TraceEvent(TraceEventType.Warning, 0, "Failed to create {0}.", description);
      return false;
    }

    /// <summary>
    /// Success is logged only as the attempt; only failures add a second trace entry.
    /// </summary>
    bool ITagFactoryService.DeleteGlobalTag(string name)
    {
      // The trailing period in the description yields a doubled period in the traced messages.
      var description = $"global tag \"{name}\".";

      TraceEvents.UserActionTrace.TraceEvent(TraceEventType.Information, 0, "Deleting {0}.", description);
      if (TagsRegistry.DeregisterTag(name))
        return true;

      TraceEvents.SystemEventTrace.TraceEvent(TraceEventType.Warning, 0, "Failed to delete {0}.", description);
      return false;
    }
    #endregion
  }
}
