using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using PRIRORA.RemotingFramework;
using System.ServiceModel;

using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Remote.Tagging;
using PRIRORA.SolraLor.Tagging;
using PRIRORA.NetworkUtils;
using PRIRORA.Severity;

using TraceEvents = PRIRORA.Severity.SeverityTraces;

namespace PRIRORA.SolraLor.NetworkClientServices
{
  /// <summary>
  /// Global tags functional service.
  /// </summary>
  [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
  internal sealed class TaggingService : KeepAliveService, ITaggingService
  {
    /// <summary>
    /// This service exported as an implemented <see cref="ControlStreamRegistryTree"/>. See class overview.
    /// </summary>
    [Export(typeof(ControlStreamRegistryTree))]
    class ServiceExport : StreamCollectionRegistryTree<TaggingService, ITaggingService> 
    {
    }

    /// <summary>
    /// This service implementation version.
    /// </summary>
    public const int Version = 1;

    #region Service implementation
    /// <summary>
    /// Service implementation version.
    /// <para>Indicates the implementation provides the <see cref="ITaggingService"/> version 1.</para>
    /// </summary>
    int ITaggingService.TaggingServiceVersion()
      => Version;
    #endregion
    #region Command interface implementation
    /// <summary>
    /// The delegate is cached lazily in a static field so each call does not allocate a new one;
    /// concurrent first calls may each create one, which is harmless.
    /// </summary>
    bool ITaggingService.AddGlobalTagToDomain(string tagName, Address address)
      => PerformOnDomain(tagName, address, addTagOperation ?? (addTagOperation = AddTag), "add global tag");
    /// <summary>
    /// Shared across all sessions, since the wrapped method is static.
    /// </summary>
    static Func<GlobalTag, Domain, bool> addTagOperation;

    /// <summary>
    /// Same caching pattern as for adding; removal goes by tag name rather than tag instance.
    /// </summary>
    bool ITaggingService.RemoveGlobalTagFromDomain(string tagName, Address address)
      => PerformOnDomain(tagName, address, removeTagOperation ?? (removeTagOperation = RemoveTag), "remove global tag");
    static Func<GlobalTag, Domain, bool> removeTagOperation;

    /// <summary>
    /// Performs an operation passed as a function on a domain referenced by the specified address and tag identified by its name.
    /// </summary>
    /// <param name="tagName">The name of the global tag.</param>
    /// <param name="address">The address of the domain.</param>
    /// <param name="operation">The function that is used to operate the domain.</param>
    /// <param name="operationName">A string describing what the operation does. Used for error logging purposes.</param>
    /// <returns>True if operation performed by <paramref name="operation"/> returns true.</returns>
    bool PerformOnDomain(string tagName, Address address, Func<GlobalTag, Domain, bool> operation, 
      string operationName)
    {
      // Fetched once so the tag and domain lookups use the same manager.
      var manager = NetworkClientApp.Instance.NetManager;

      var tag = manager.GlobalTagsRegistry.GetTag(tagName);
      // An unknown tag name fails silently, with no trace entry, before any domain lookup.
      if (tag == null)
      {
        return false;
      }

      var domain = manager.Domains.GetDomain(address);
      // An unknown address also fails without tracing; only attempted operations are logged.
      if (domain == null)
      {
        return false;
      }
      // Looked up by the resolved domain's own address, which is the one used to name it.
      var domainName = manager.Domains.Lookup(domain.Address);
      var description = $"\"{operationName}\" on {domainName} with {tag}";

      TraceEvents.UserActionTrace.TraceEvent(TraceEventType.Information, 0, "Performing {0}.", description);
      // The operation's bool is the only result; exceptions it throws propagate to the caller.
      if (operation(tag, domain))
        return true;

      TraceEvents.SystemEventTrace.TraceEvent(TraceEventType.Warning, 0, "Failed to perform {0}.", description);
      return false;
    }

    /// <summary>
    /// The result reflects what SetOrAddTags reports about the domain's tags.
    /// </summary>
    static bool AddTag(GlobalTag tag, Domain domain)
      => domain.SetOrAddTags(tag);

    /// <summary>
    /// Removes by name, so any tag on the domain with that name is targeted, not only this
    /// instance.
    /// </summary>
    static bool RemoveTag(GlobalTag tag, Domain domain)
      => domain.RemoveTags(tag.Name);
    #endregion
  }
}
