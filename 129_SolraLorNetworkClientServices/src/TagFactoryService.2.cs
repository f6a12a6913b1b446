/*
 * Exposes a per-session remote service that creates, deletes, reorders and sorts the global tags
 * held by the GlobalTagsRegistry reached through
 * DatabaseContextActivityQueue.Instance.ReplaceStub. Each operation except the version query names
 * the thread, traces an information line built from its arguments, and calls one registry method.
 * It turns that method's result into a bool and traces a warning when the registry refuses.
 * Exceptions are caught, traced as errors and reported as false, and the debug name is cleared in
 * finally on every path.
 */
using System;
using System.Diagnostics;
using System.ServiceModel;

using System.ComponentModel.Composition;

using PRIRORA.SolraLor.Tagging;
using PRIRORA.SolraLor.Remote.Tagging;

using PRIRORA.RemotingFramework;
using PRIRORA.NetworkUtils.Platform;

using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.SolraLor.NetworkClientServices
{
    /// <summary>
    /// An injectable service which adds or removes tags from the
    /// collection of global tags hosted by the underlying network representation.
    /// </summary>
    [ServiceBehavior( InstanceContextMode = InstanceContextMode.PerSession )]
    internal sealed class TagFactoryService : KeepAliveService, ITagFactoryService
    {
        /// <summary>
        /// Defines the version number for this service.
        /// </summary>
        public const int ServiceVersion = 1;

        /// <summary>
        /// Provides the source for tracing information about component services.
        /// </summary>
        static readonly SeverityTraceSource traceSource = new SeverityTraceSource( "TagFactoryService", SourceLevels.Information );

        /// <summary>
        /// The registry is resolved on every access, so no reference to it is kept across the
        /// session. The assertion covers only Instance and is compiled out of release builds.
        /// </summary>
        GlobalTagsRegistry TagsRegistry
        {
            get
            {
                Debug.Assert( DatabaseContextActivityQueue.Instance != null );

                return DatabaseContextActivityQueue.Instance.ReplaceStub.GlobalTagsRegistry;
            }
        }

        /// <summary>
        /// Declared public instead of as an explicit interface member, unlike the other operations
        /// here, so it can also be called on the class itself.
        /// </summary>
        public int TagFactoryServiceVersion()
        {
            return ServiceVersion;
        }

        bool ITagFactoryService.CreateGlobalTag( string tagName, bool topLevel )
        {
            try
            {
                ThreadManager.AddAndSetDebugName( "TagFactoryService.CreateGlobalTag" );

                // The description is formatted once and reused in the information and warning
                // traces. For example, tagName Alarms with topLevel true gives global tag "Alarms"
                // (top level: True).
                string description = $"global tag \"{tagName}\" (top level: {topLevel})";

                traceSource.TraceInformation( "Creating {0}.", description );

                GlobalTag tag = TagsRegistry.RegisterTag( tagName, topLevel );
                // A null tag is the only failure signal checked from RegisterTag, and the created
                // tag itself is not returned to the caller.
                if ( tag == null )
                {
                    traceSource.TraceWarning( "Failed to create {0}.", description );

                    return false;
                }

                return true;
            }
            catch ( Exception e )
            {
                traceSource.TraceError( $"CreateGlobalTag: Encountered exception: {e}" );
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }

            return false;
        }

        bool ITagFactoryService.DeleteGlobalTag( string tagName )
        {
            try
            {
                ThreadManager.AddAndSetDebugName( "TagFactoryService.DeleteGlobalTag" );
                string description = $"global tag \"{tagName}\".";

                traceSource.TraceInformation( "Deleting {0}.", description );

                // Tags are deleted by name, and a false from DeregisterTag is traced as a warning
                // and passed back.
                if ( !TagsRegistry.DeregisterTag( tagName ) )
                {
                    traceSource.TraceWarning( "Failed to delete {0}.", description );

                    return false;
                }

                return true;
            }
            catch ( Exception e )
            {
                traceSource.TraceError( $"DeleteGlobalTag: Encountered exception: {e}" );
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }

            return false;
        }

        bool ITagFactoryService.MoveGlobalTag( string tagName, int position )
        {
            try
            {
                ThreadManager.AddAndSetDebugName( "TagFactoryService.MoveGlobalTag" );
                string description = $"global tag \"{tagName}\" to {position}.";

                traceSource.TraceInformation( "Moving {0}.", description );

                // The position goes to ReorderTag unchanged because no range check is made in this
                // method.
                if ( !TagsRegistry.ReorderTag( tagName, position ) )
                {
                    traceSource.TraceWarning( "Failed to move {0}.", description );

                    return false;
                }

                return true;
            }
            catch ( Exception e )
            {
                traceSource.TraceError( $"MoveGlobalTag: Encountered exception: {e}" );
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }

            return false;
        }

        bool ITagFactoryService.SortGlobalTags( bool firstOption, bool secondOption )
        {
            try
            {
                ThreadManager.AddAndSetDebugName( "TagFactoryService.SortGlobalTags" );

                // The method checks no result from SortTags, so true means only that it did not
                // throw. Both flags are forwarded unchanged.
                TagsRegistry.SortTags( firstOption, secondOption );

                return true;
            }
            catch ( Exception e )
            {
                traceSource.TraceError( $"SortGlobalTags: Encountered exception: {e}" );
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }

            // Reached only after an exception was caught.
            return false;
        }

        /// <summary>
        /// A class used for lookup purposes.
        /// </summary>
        [Export( typeof( IDescribesService ) )]
        class Descriptor : ServiceDescriptor<TagFactoryService, ITagFactoryService>
        {
        }
    }
}
