/*
 * Exposes a per-session WCF service that attaches a global tag to a domain, or detaches one from
 * it, with the domain picked by address. Both operations pass a delegate to PerformTagAction. It
 * resolves the tag by name from the global tags registry and the domain by address, logs the
 * attempt, runs the delegate and logs a warning if the delegate reports failure. The service is
 * published through a MEF-exported descriptor nested in the class.
 */
using System;
using System.Diagnostics;
using System.ServiceModel;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Remote.Tagging;
using PRIRORA.SolraLor.Tagging;
using PRIRORA.NetworkUtils;
using PRIRORA.RemotingFramework;
using PRIRORA.Severity;
using ExportAttribute = System.ComponentModel.Composition.ExportAttribute;

namespace PRIRORA.SolraLor.NetworkClientServices
{
  /// <summary>
  /// PerSession makes WCF create one instance of this class for each client session.
  /// </summary>
  [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
  internal sealed class DatabaseTreeActivityService
    : KeepAliveService, ITaggingService
  {
    /// <summary>
    /// Exported through MEF as IDescribesService, pairing this implementation with the
    /// ITaggingService contract.
    /// </summary>
    [Export(typeof (IDescribesService))]
    private class Descriptor
      : ServiceDescriptor<DatabaseTreeActivityService, ITaggingService> {}

    public const int containerPosition = 1;

#region ITaggingService spec

    private static readonly SeverityTraceSource trace =
      new SeverityTraceSource("TaggingService", SourceLevels.Information);

    /// <summary>
    /// Returns false without logging when the tag name is unknown or no domain exists at the
    /// address. Otherwise it logs, then returns the delegate's result and logs a warning when that
    /// result is false.
    /// </summary>
    private bool PerformTagAction
      (string tagName, Address address,
        Func<GlobalTag, Domain, bool> action, string description)
    {
      var manager = ActionStreamActivityService.Instance.ReduceRegistryAndClonePane;
      var globalTag = manager.GlobalTagsRegistry.GetTag(tagName);
      if (globalTag == null) {
        return false;
      }
      var domain = manager.Domains.GetDomain(address);
      if (domain == null) {
        return false;
      }
      // The resolved name is used only to build the log text.
      var name = manager.Domains.Lookup(domain.Address);
      var operation = string.Format("\"{0}\" on {1} with {2}", description, name, globalTag);
      trace.TraceEvent
        (TraceEventType.Information, 0, "Performing {0}.", operation);
      if (action(globalTag, domain)) {
        return true;
      }
      trace.TraceEvent
        (TraceEventType.Warning, 0, "Failed to perform {0}.", operation);
      return false;
    }

    int ITaggingService.TaggingServiceVersion()
    {
      return 1;
    }

    bool ITaggingService.AddGlobalTagToDomain
      (string tagName, Address address)
    {
      return PerformTagAction
        (tagName, address,
          (tag, domain) =>
            domain.SetOrAddTags(new ITag[]{ tag }), "add global tag");
    }

    bool ITaggingService.RemoveGlobalTagFromDomain
      (string tagName, Address address)
    {
      return PerformTagAction
        (tagName, address,
          (tag, domain) =>
            domain.RemoveTags(new[]{ tag.Name }), "remove global tag");
    }

#endregion
  }
}
