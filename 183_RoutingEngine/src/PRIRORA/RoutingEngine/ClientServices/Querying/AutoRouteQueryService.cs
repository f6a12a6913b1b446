namespace PRIRORA.RoutingEngine.ClientServices.Querying
{
    using System.ComponentModel.Composition;
    using System.ServiceModel;

    using PRIRORA.RemotingFramework;
    using PRIRORA.RoutingEngine.ClientServices.Querying.Sessions;
    using PRIRORA.Severity;
    using PRIRORA.Routing.Remote;
    using PRIRORA.Routing.Remote.Querying;


    /// <summary>
    /// A singleton wcf instance per session.
    /// </summary>
    [ServiceBehavior( InstanceContextMode = InstanceContextMode.PerSession, ConcurrencyMode = ConcurrencyMode.Single )]
    public sealed class AutoRouteQueryService
        : QueryService<AutoRouteQuerySession>
        , IAutoRouteQueryService
    {
        /// <summary>
        /// Trace the children of this service
        /// </summary>
        private static readonly SeverityTraceSource childWrapper = new SeverityTraceSource( nameof( AutoRouteQueryService ) );


        /// <summary>
        /// A non-static, publically creatable parent.
        /// </summary>
        public AutoRouteQueryService()
            : base( nameof( AutoRouteQueryService ), childWrapper )
        {
        }


        /// <exclude />
        protected override AutoRouteQuerySession BuildSession( SubjectStyle style )
        {
            // The style argument is ignored, so every session is built the same way whatever
            // subject style is asked for. The session gets this service instance, which WCF
            // creates once per client session and runs one call at a time.
            return new AutoRouteQuerySession( this );
        }


        #region IAutoRouteQueryService - interface with the connection

        /// <exclude />
        string IAutoRouteQueryService.GetSubjectName( Subject outputCollection )
        {
            // When the subject converts to no domain object, the client receives null instead of
            // an exception.
            return ConvertSubjectToDomain( outputCollection )?.Name;
        }

        #endregion


        /// <summary>
        /// A type that describes the standard functionality of the service
        /// </summary>
        [Export( typeof( IDescribesService ) )]
        private class AddinCollectionMethodTree
            : ServiceDescriptor<AutoRouteQueryService, IAutoRouteQueryService>
        {
        }
    }
}
