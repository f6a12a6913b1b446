/*
 * Exposes, per client session, remote operations that add a global tag to a domain or remove one
 * from it. Both public methods pass a lambda to PerformTagOperation. That helper resolves the tag
 * by name and the domain by address, logs the attempt, runs the lambda and returns its result. The
 * public methods own the debug-name bracketing and the exception handling, so exceptions escaping
 * the helper or the lambda are logged there and become false.
 */
using System;
using System.Linq;
using System.ServiceModel;
using PRIRORA.UtilsLib;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Tagging;
using PRIRORA.SolraLor.Remote.Services;
using PRIRORA.RemotingFramework;
using PRIRORA.RemotingFramework.Services;
using PRIRORA.SolraLor;
using PRIRORA.Severity;

namespace PRIRORA.SolraLor.NetworkClientServices
{
	[ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
	internal sealed class TaggingService : PRIRORA.NetworkUtils.Platform.KeepAliveService, PRIRORA.SolraLor.Remote.Tagging.ITaggingService
    {
        #region Constants
        // Interface version

        public const int InterfaceVersion = 1;

        #endregion

        #region Readonly fields

        private static readonly SeverityTraceSource Log = new SeverityTraceSource("TaggingService", System.Diagnostics.SourceLevels.Information);

		#endregion

		#region Remote.Tagging.ITaggingService implementation

		int PRIRORA.SolraLor.Remote.Tagging.ITaggingService.TaggingServiceVersion ()
        {
            return InterfaceVersion;
        }

		bool PRIRORA.SolraLor.Remote.Tagging.ITaggingService.AddGlobalTagToDomain(string tagName, PRIRORA.SolraLor.Address address)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("TaggingService.AddGlobalTagToDomain");
                // The tag is wrapped in a one-element array for SetOrAddTags, and that call's bool
                // becomes the result.
                return PerformTagOperation(tagName, address, (tag, domain) => domain.SetOrAddTags(new ITag[] { tag }), "add global tag");
            }
            catch (Exception e)
            {
                Log.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, string.Format("AddGlobalTagToDomain: Encountered exception {0}", e));
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }

            return false;
        }

        bool PRIRORA.SolraLor.Remote.Tagging.ITaggingService.RemoveGlobalTagFromDomain(string tagName, PRIRORA.SolraLor.Address address)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("TaggingService.RemoveGlobalTagFromDomain");
                // Removal is requested by the tag's name rather than the tag object, as a
                // one-element name array.
                return PerformTagOperation(tagName, address, (tag, domain) => domain.RemoveTags(new string[] { tag.Name }), "remove global tag");
            }
            catch (Exception e)
            {
                Log.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, string.Format("RemoveGlobalTagFromDomain: Encountered exception: {0}", e));
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }

            return false;
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Reads DisableStream once, so the tag lookup and the domain lookup come from the same
        /// NetManager. A missing tag or domain returns false before anything is logged; only an
        /// attempted operation is traced.
        /// </summary>
        private bool PerformTagOperation(string tagName, PRIRORA.SolraLor.Address address, Func<GlobalTag, Domain, bool> operation, string operationName)
        {
            NetManager globals = TextFileLoaderDriveConverter.Instance.DisableStream;

            // Retrieve from the registry
            GlobalTag tag = globals.GlobalTagsRegistry.GetTag(tagName);
            if (tag == null)
            {
                return false;
            }

            // Retrieve the Domain
            Domain domain = globals.Domains.GetDomain(address);
            if (domain == null)
            {
                return false;
            }

            // Get the name of the device, for diagnostic purposes
            DomainName componentName = globals.Domains.Lookup(domain.Address);
            // With operationName add global tag and a domain named Pump1 this reads "add global
            // tag" on Pump1 with, followed by the tag's string form, and the same text serves both
            // the attempt and failure traces.
            string logMessage = string.Format("\"{0}\" on {1} with {2}", operationName, componentName, tag);

            Log.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "Performing {0}.", logMessage);

            // Go
            if (operation(tag, domain))
            {
                return true;
            }
            else
            {
                Log.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0, "Failed to perform {0}.", logMessage);
                return false;
            }
        }

        #endregion

        #region Descriptor class

        /// <summary>
        /// The MEF export under IDescribesService pairs TaggingService with its ITaggingService
        /// contract for discovery.
        /// </summary>
        [System.ComponentModel.Composition.Export(typeof(IDescribesService))]
		private class Descriptor : ServiceDescriptor<TaggingService, PRIRORA.SolraLor.Remote.Tagging.ITaggingService> { }

		#endregion
	}
}
