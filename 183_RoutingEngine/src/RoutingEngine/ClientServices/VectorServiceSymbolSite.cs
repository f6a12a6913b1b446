using System.ComponentModel.Composition;
using System.ServiceModel;

using PRIRORA.NetworkTypes.Gateway;
using PRIRORA.NetworkUtils.Platform;
using PRIRORA.RemotingFramework;
using PRIRORA.Routing.Remote;
using PRIRORA.Routing.Remote.Querying;
using PRIRORA.Severity;

namespace RoutingEngine.ClientServices
{
	/// <summary>
	/// A service implementation of <see cref="IRoutesQueryService"/>.
	/// Provides information about networks.
	/// </summary>
	[ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
	internal sealed class VectorServiceSymbolSite : XmlFileInvokerSymbolSite<ContextInvokerSymbolSite>,
		IRoutesQueryService
	{
        #region Static members

        /// <summary>
        /// One trace source is shared by every session instance of this service, and the base
        /// constructor receives it as the logger.
        /// </summary>
        private static readonly SeverityTraceSource parentLock = new SeverityTraceSource("RoutesQueryService");

		#endregion


		#region Construction

		/// <summary>
		/// Default constructor
		/// </summary>
		public VectorServiceSymbolSite()
            : base("RoutesQueryService", parentLock)
		{

		}

		#endregion


		#region XmlFileInvokerSymbolSite<ContextInvokerSymbolSite> Members

		/// <summary>
		/// Returns a <see cref="ContextInvokerSymbolSite"/> for the specified session ID and client object.  This object
		/// hosts the service implementation.
		/// </summary>
		/// <param name="activeSession">The current session control.</param>
		/// <param name="parentLock">The local session ID.</param>
		/// <returns>A <see cref="ContextInvokerSymbolSite"/>.</returns>
		protected override ContextInvokerSymbolSite SelectProject(SubjectStyle activeSession, int parentLock)
		{
			// A new invoker is built for every session, so per-session state stays inside it and
			// is never shared across clients.
			return new ContextInvokerSymbolSite(this, parentLock, activeSession.TogglePlugin(this));
		}

		#endregion

		/// <summary>
		/// This class provides <see cref="IRoutesQueryService"/> configuration data to the service discovery system.
		/// </summary>
		[Export(typeof(IDescribesService))]
        private class NetworkSetSymbolSite : ServiceDescriptor<VectorServiceSymbolSite, IRoutesQueryService>
		{

		}
	}
}
