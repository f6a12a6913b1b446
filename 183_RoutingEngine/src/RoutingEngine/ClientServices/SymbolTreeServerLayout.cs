namespace RoutingEngine.ClientServices
{
    using System.ComponentModel.Composition;
    using System.Diagnostics;
    using System.ServiceModel;

    using PRIRORA.NetworkTypes.RoutingAssignerArgs;
    using PRIRORA.Routing.Remote;
    using PRIRORA.Severity;

    /// <summary>
    /// A server implementation that serves auto-route query clients, with one instance per client session.
    /// </summary>
    [ServiceBehavior(
        InstanceContextMode = InstanceContextMode.PerSession, 
        ConcurrencyMode = ConcurrencyMode.Single)]
    public sealed class SymbolTreeServerLayout : PathAttributeServerLayout<TextFileInfoServerLayout>, DirectoryTokenServerLayout
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SymbolTreeServerLayout"/> class. 
        /// </summary>
        public SymbolTreeServerLayout()
        {
        }

        /// <summary>
        /// One static trace source is shared by every per-session instance of this service.
        /// </summary>
        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("AutoRouteQueryService", true);

        /// <inheritdoc />
        public override TraceSource colorLength
        {
            get
            {
                return traceSource;
            }
        }

        /// <inheritdoc />
        protected override TextFileInfoServerLayout DisconnectDirectory(SubjectStyle style)
        {
            // The style argument is ignored: every client session gets the same kind of session
            // object, bound to this server.
            return new TextFileInfoServerLayout(this);
        }

        /// <summary>
        /// A Managed Extensibility Framework component that provides a concrete implementation of 
        /// <see cref="WindowScopeServerLayout{TService,TQueryService}"/> for this service. 
        /// </summary>
        [Export(typeof(LineProviderServerLayout))]
        private class ServiceExport 
            : WindowScopeServerLayout<SymbolTreeServerLayout, DirectoryTokenServerLayout>
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="ServiceExport"/> class. 
            /// </summary>
            public ServiceExport()
            {
            }
        }
    }
}
