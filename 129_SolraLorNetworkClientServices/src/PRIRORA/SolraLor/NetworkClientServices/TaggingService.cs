/*
 * Exposes a per-session remote service that adds a global tag to a domain or removes one from it.
 * Both operations go through a single helper. It resolves the tag by name and the domain by
 * address from the plugin's network manager, traces the request, and runs the supplied delegate on
 * the pair. The delegate's boolean becomes the result, with a Warning trace when it is false.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.ServiceModel;

using PRIRORA.Severity;

using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Remote.Tagging;
using PRIRORA.SolraLor.Tagging;
using PRIRORA.NetworkUtils.Platform;
using PRIRORA.RemotingFramework;

namespace PRIRORA.SolraLor.NetworkClientServices
{
    /// <summary>
    /// Provides remote access to manage tags on the drive service.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    internal sealed class TaggingService : KeepAliveService, ITaggingService
    {
        #region Constants

        public const int Version = 1;

        #endregion

        #region Constructors

        public TaggingService() : base() { }

        #endregion

        #region Private Properties

        /// <summary>
        /// Tracesource for this service.
        /// </summary>
        private static readonly SeverityTraceSource Tracer = new SeverityTraceSource(
            nameof(TaggingService),
            SourceLevels.Information);

        #endregion

        #region Private Members

        /// <summary>
        /// The tag is resolved before the domain. If either is missing, the helper returns false
        /// without any trace, so an unknown name or address is never logged. operationName is used
        /// only in trace text.
        /// </summary>
        private bool PerformTagOperation(string tagName, Address address, Func<GlobalTag, Domain, bool> operation, string operationName)
        {
            var net = NetworkClientServicesPlugin.Instance.NetManager;

            var tag = net.GlobalTagsRegistry.GetTag(tagName);
            if (tag == null)
            {
                return false;
            }

            var domain = net.Domains.GetDomain(address);
            if (domain == null)
            {
                return false;
            }

            // The looked-up name is used only to identify the domain in the trace.
            var domainName = net.Domains.Lookup(domain.Address);

            var description = $"\"{operationName}\" on {domainName} with {tag}";

            Tracer.TraceEvent(
                TraceEventType.Information,
                0,
                "Performing {0}.",
                description);

            // The delegate decides success: adding calls SetOrAddTags with the tag object, while
            // removal calls RemoveTags with the tag's name.
            if (operation(tag, domain))
            {
                return true;
            }

            Tracer.TraceEvent(
                TraceEventType.Warning,
                0,
                "Failed to perform {0}.",
                description);

            return false;
        }

        #endregion

        #region Public Methods

        /// <inheritdoc />
        int ITaggingService.TaggingServiceVersion()
            => Version;

        /// <inheritdoc />
        bool ITaggingService.AddGlobalTagToDomain(string tagName, Address address)
            => PerformTagOperation(tagName, address, (tag, domain) => domain.SetOrAddTags(tag), "add global tag");

        /// <inheritdoc />
        bool ITaggingService.RemoveGlobalTagFromDomain(string tagName, Address address)
            => PerformTagOperation(tagName, address, (tag, domain) => domain.RemoveTags(tag.Name), "remove global tag");

        #endregion

        #region Inner Class

        /// <summary>
        /// Provides a set of information about the <see cref="TaggingService" />.
        /// </summary>
        [Export(typeof(IDescribesService))]
        private class Descriptor : ServiceDescriptor<TaggingService, ITaggingService>
        {
        }
        #endregion
    }
}
