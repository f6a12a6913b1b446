/*
 * Exposes a per-session remote service that adds a global tag to, or removes one from, a domain
 * identified by address. Both operations name the thread and then pass the tag name, the address,
 * a lambda and a label to PerformTagOperation. That method resolves the tag and the domain from
 * DatabaseContextActivityQueue.Instance.ReplaceStub and runs the lambda only when both exist. The
 * callers handle exceptions: any exception from the lookups or the lambda is caught, traced as an
 * error and reported as false, and the debug name is cleared in finally.
 */
using System;
using System.Linq;
using System.Diagnostics;
using System.ServiceModel;
using System.ComponentModel.Composition;

using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Tagging;
using PRIRORA.SolraLor.Remote.Tagging;

using PRIRORA.RemotingFramework;
using PRIRORA.NetworkUtils.Platform;

using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.SolraLor.NetworkClientServices
{
    /// <summary>
    /// An injectable service method to associate global tags on 
    /// the overall collection to specific domains within the collection.
    /// </summary>
    [ServiceBehavior( InstanceContextMode = InstanceContextMode.PerSession )]
    internal sealed class TaggingService : KeepAliveService, ITaggingService
    {
        /// <summary>
        /// Defines the version number for this service.
        /// </summary>
        public const int ServiceVersion = 1;

        /// <summary>
        /// Provides the source for tracing information about component services.
        /// </summary>
        static readonly SeverityTraceSource traceSource = new SeverityTraceSource( "TaggingService", SourceLevels.Information );

        /// <summary>
        /// Has no try block of its own and relies on its callers to catch exceptions. It returns
        /// false without tracing when the tag name or the address does not resolve, and only a
        /// false from the operation itself is traced as a warning.
        /// </summary>
        bool PerformTagOperation( string tagName, Address address, Func<GlobalTag, Domain, bool> operation, string operationName )
        {
            // ReplaceStub is read once into data, so both lookups and the name lookup use the same
            // object.
            NetManager data = DatabaseContextActivityQueue.Instance.ReplaceStub;

            GlobalTag tag = data.GlobalTagsRegistry.GetTag( tagName );
            if ( tag == null )
            {
                return false;
            }

            Domain domain = data.Domains.GetDomain( address );
            if ( domain == null )
            {
                return false;
            }

            DomainName name = data.Domains.Lookup( domain.Address );

            string description = $"\"{operationName}\" on {name} with {tag}";
            traceSource.TraceInformation( "Performing {0}.", description );

            if ( !operation( tag, domain ) )
            {
                traceSource.TraceWarning( "Failed to perform {0}.", description );

                return false;
            }

            return true;
        }

        int ITaggingService.TaggingServiceVersion()
        {
            return ServiceVersion;
        }

        bool ITaggingService.AddGlobalTagToDomain( string tagName, Address address )
        {
            try
            {
                ThreadManager.AddAndSetDebugName( "TaggingService.AddGlobalTagToDomain" );

                return PerformTagOperation( tagName, address, ( tag, domain ) => domain.SetOrAddTags( tag ), "add global tag" );
            }
            catch ( Exception e )
            {
                traceSource.TraceError( $"AddGlobalTagToDomain: Encountered exception {e}" );
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }

            return false;
        }

        bool ITaggingService.RemoveGlobalTagFromDomain( string tagName, Address address )
        {
            try
            {
                ThreadManager.AddAndSetDebugName( "TaggingService.RemoveGlobalTagFromDomain" );

                // Removal goes by tag.Name, while adding passes the GlobalTag object itself.
                return PerformTagOperation( tagName, address, ( tag, domain ) => domain.RemoveTags( tag.Name ), "remove global tag" );
            }
            catch ( Exception e )
            {
                traceSource.TraceError( $"RemoveGlobalTagFromDomain: Encountered exception: {e}" );
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }

            return false;
        }

        /// <summary>
        /// Exported through MEF as IDescribesService so that this service can be found the same way
        /// as the others.
        /// </summary>
        [Export( typeof( IDescribesService ) )]
        class Descriptor : ServiceDescriptor<TaggingService, ITaggingService>
        {
        }
    }
}
