/*
 * Adds or removes a global tag on the domain at a given address for remote clients. Both interface
 * methods set a thread debug name and pass a lambda to PerformTagOperation. That method resolves
 * the tag by name and the domain by address, logs the action and runs the lambda. Exceptions are
 * logged and turned into false, with the debug name cleared in finally.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.ServiceModel;

using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Remote.Tagging;
using PRIRORA.SolraLor.Tagging;
using PRIRORA.NetworkUtils.Platform;
using PRIRORA.RemotingFramework;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.SolraLor.NetworkClientServices
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    internal sealed class TaggingService : KeepAliveService, ITaggingService
    {
        public const Int32 Version = 1;

        readonly static SeverityTraceSource log = new SeverityTraceSource("TaggingService", SourceLevels.Information);

        /// <summary>
        /// Returns false without logging when the tag name or the address does not resolve, so only
        /// a refused operation produces a warning. The caller's lambda decides what the tag does to
        /// the domain, and its Boolean becomes the result.
        /// </summary>
        Boolean PerformTagOperation(String tagName, Address address, Func<GlobalTag, Domain, Boolean> operation, String description)
        {
            // Fetched once so both lookups use the same manager within the call.
            NetManager netManager = NetworkModel.Instance.Manager;

            GlobalTag tag = netManager.GlobalTagsRegistry.GetTag(tagName);

            if (tag == null)
                return false;

            Domain domain = netManager.Domains.GetDomain(address);

            if (domain == null)
                return false;

            DomainName domainName = netManager.Domains.Lookup(domain.Address);

            String header = $"\"{description}\" on {domainName} with {tag}";

            log.TraceEvent(TraceEventType.Information, default, $"Performing {header}.");

            if (operation(tag, domain))
                return true;

            log.TraceEvent(TraceEventType.Warning, default, $"Failed to perform {header}.");

            return false;
        }

        Int32 ITaggingService.TaggingServiceVersion() => Version;

        Boolean ITaggingService.AddGlobalTagToDomain(String tagName, Address address)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("TaggingService.AddGlobalTagToDomain");

                return PerformTagOperation(tagName, address, (tag, domain) => domain.SetOrAddTags(tag), "add global tag");
            }
            catch (Exception e)
            {
                log.TraceEvent(TraceEventType.Error, default, $"{nameof(ITaggingService.AddGlobalTagToDomain)}: Encountered exception {e}");
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }

            return false;
        }

        Boolean ITaggingService.RemoveGlobalTagFromDomain(String tagName, Address address)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("TaggingService.RemoveGlobalTagFromDomain");

                // Removal goes by the tag's name rather than the tag object, and the tag must
                // still exist in the registry for PerformTagOperation to get this far.
                return PerformTagOperation(tagName, address, (tag, domain) => domain.RemoveTags(tag.Name), "remove global tag");
            }
            catch (Exception e)
            {
                log.TraceEvent(TraceEventType.Error, default, $"{nameof(ITaggingService.RemoveGlobalTagFromDomain)}: Encountered exception: {e}");
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }

            return false;
        }

        [Export(typeof(IDescribesService))]
        class TaggingServiceDescriptor : ServiceDescriptor<TaggingService, ITaggingService>
        { }
    }
}
