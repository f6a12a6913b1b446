namespace PRIRORA.SolraLor.NetworkClientServices
{
    using System;
    using System.Diagnostics;           // SourceLevels
    using System.ComponentModel.Composition;
    using System.ServiceModel;          // InstanceContextMode

    using PRIRORA.RemotingFramework;
    using PRIRORA.Severity;                         // SeverityTraceSource
    using PRIRORA.SolraLor.Tagging;                    // GlobalTagsRegistry
    using PRIRORA.SolraLor.Remote;
    using PRIRORA.SolraLor.Remote.Tagging;             // ITagFactoryService
    using PRIRORA.UtilsLib.Composition;             // IServerBootstrapComponent, ServerBootstrapComponent
    using PRIRORA.NetworkUtils;                     // KeepAliveService


    /// <summary>
    /// Instances of this class implement the tagging service.
    /// </summary>
    /// <remarks>
    /// A service instance persists as long as a client session is active.
    /// </remarks>
    [ServiceBehavior( InstanceContextMode = InstanceContextMode.PerSession)]
    sealed class TagFactoryService : KeepAliveService, ITagFactoryService
    {

        /// <summary>
        /// The API version.
        /// </summary>
        public const Int32 ApiVersion = 1;

        /// <summary>
        /// Trace token.
        /// </summary>
        static readonly SeverityTraceSource TraceToken = 
                        new SeverityTraceSource( "TagFactoryService", SourceLevels.Information);

        /// <summary>
        /// Gets the tags server.
        /// </summary>
        /// <value>
        /// The tags server.
        /// </value>
        GlobalTagsRegistry TagsServer { get { return MainComponent.Instance.Manager.GlobalTagsRegistry; } }

        /// <summary>
        /// Gets the tag factory version.
        /// </summary>
        /// <returns>
        /// The version of the service exposed by the returned channel.
        /// </returns>
        /// <seealso cref="ITagFactoryService"/>
        public Int32 TagFactoryServiceVersion()
        {
            // Clients compare this value to confirm which contract they are talking to.
            return ApiVersion;
        }

        /// <summary>
        /// Instructs the server to create a global tag.
        /// </summary>
        /// <param name="tagName">The local part of the tag to create.</param>
        /// <param name="topLevel">if set to <c>true</c> this new tag is top-level.</param>
        /// <returns>
        /// <c>true</c> if the server has successfully created the tag; <c>false</c> if the creation failed
        /// or has not been permitted.
        /// </returns>
        Boolean ITagFactoryService.CreateGlobalTag( String tagName, Boolean topLevel)
        {
            // One message string is used for both the start trace and the failure trace, so both
            // log entries name the same tag and arguments.
            var message = String.Format( "global tag \"{0}\" (top level: {1})", tagName, topLevel);
            TraceToken.TraceEvent( TraceEventType.Information, 0, "Creating {0}.", message);

            // A null result means the tag was not created; the reason is not passed back to the
            // client.
            var createdTag = TagsServer.RegisterTag( tagName, topLevel);
            if (createdTag != null)
                return true;

            TraceToken.TraceEvent( TraceEventType.Warning, 0, "Failed to create {0}.", message);
            return false;
        }

        /// <summary>
        /// Instructs the server to delete a global tag.
        /// </summary>
        /// <param name="tagName">The tag.</param>
        /// <returns>
        /// <c>true</c> if the server has successfully deleted the tag; <c>false</c> if the deletion failed
        /// or has not been permitted.
        /// </returns>
        Boolean ITagFactoryService.DeleteGlobalTag( String tagName)
        {
            var message = String.Format( "global tag \"{0}\".", tagName);
            TraceToken.TraceEvent( TraceEventType.Information, 0, "Deleting {0}.", message);

            // Only a true result counts as success; any other outcome is logged as a warning and
            // reported as false.
            var result = TagsServer.DeregisterTag( tagName);
            if (result == true)
                return true;

            TraceToken.TraceEvent( TraceEventType.Warning, 0, "Failed to delete {0}.", message);
            return false;
        }

        /// <summary>
        /// Instructs the server to move a global tag in the global tag list.
        /// </summary>
        /// <param name="tagName">The tag.</param>
        /// <param name="position">The new position of the tag in the tag list.</param>
        /// <returns>
        /// <c>true</c> if the server has successfully moved the tag; <c>false</c> if the move failed
        /// or has not been permitted.
        /// </returns>
        Boolean ITagFactoryService.MoveGlobalTag( String tagName, Int32 position)
        {
            var message = String.Format( "global tag \"{0}\" to {1}.", tagName, position);
            TraceToken.TraceEvent( TraceEventType.Information, 0, "Moving {0}.", message);

            var result = TagsServer.ReorderTag( tagName, position);
            if (result == true)
                return true;

            TraceToken.TraceEvent( TraceEventType.Warning, 0, "Failed to move {0}.", message);
            return false;
        }

        /// <summary>
        /// Instructs the server to sort the global tags by category or name.
        /// </summary>
        /// <param name="byCategory">if set to <c>true</c> sorting is done by category instead of name.</param>
        /// <param name="descending">if set to <c>true</c> sorting is in descending order.</param>
        /// <returns>
        /// <c>true</c> if the server has successfully sorted the global tags; <c>false</c> if the sorting failed
        /// or has not been permitted.
        /// </returns>
        Boolean ITagFactoryService.SortGlobalTags( Boolean byCategory, Boolean descending)
        {
            // Success is always reported, because SortTags returns nothing to check; a failure can
            // reach the client only as an exception.
            TagsServer.SortTags( byCategory, descending);
            return true;
        }


        #region class definitions

        /// <summary>
        /// Private default service descriptor.
        /// </summary>
        [Export( typeof(IDescribesService))]
        class DefaultServiceDescriptor : ServiceDescriptor<TagFactoryService, ITagFactoryService> { }

        #endregion
    }
}
