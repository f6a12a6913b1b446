using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.ServiceModel;

using PRIRORA.Routing.Remote;
using PRIRORA.Routing.Remote.Querying;
using PRIRORA.NetworkTypes.Gateway;
using PRIRORA.NetworkUtils.Platform;
using PRIRORA.RemotingFramework;
using PRIRORA.RoutingEngine.ClientServices.Querying;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.SolraLor;

namespace RoutingEngine.ClientServices
{
	/// <summary>
	/// A service implementation of <see cref="IRoutingQueryService"/>.
	/// This service provides information about the routes present in the network.
	/// </summary>
	[ServiceBehavior(InstanceContextMode=InstanceContextMode.PerSession)]
    internal sealed class MethodContextSymbolSite : XmlFileInvokerSymbolSite<WindowProviderSymbolSite>,
		IRoutingQueryService
	{
        #region Static members

        /// <summary>
        /// A single trace source is shared across all sessions; it is also the logger for
        /// exceptions caught below.
        /// </summary>
        private static readonly SeverityTraceSource parentLock = new SeverityTraceSource("RoutingQueryService");

        #endregion

        #region Construction

		/// <summary>
		/// Default constructor
		/// </summary>
		public MethodContextSymbolSite()
            : base("RoutingQueryService", parentLock)
		{

		}

		#endregion

        #region IRoutingQueryService members

        /// <summary>
        /// Retrieves the composite address of the domain containing the subject.
        /// </summary>
        /// <param name="subject">The ID of the desired Subject to query.</param>
        /// <returns>The Subject's domain address.</returns>
        Address IRoutingQueryService.GetSubjectDomainAddress(Subject subject)
        {
            // Exceptions are logged and never reach the client; the caller receives the fully
            // masked address instead.
            try
            {
                ThreadManager.AddAndSetDebugName("RoutingQueryService.GetSubjectDomainAddress");
                var domain = ConvertSubjectToDomain(subject);
                // A subject with no domain also yields the fully masked address, so the client
                // cannot tell it apart from a failure.
                var retVal = domain?.Address ?? Address.FullyMasked;
                return retVal;
            }
            catch (Exception ex)
            {
                parentLock.TraceEvent(TraceEventType.Error, 0,
                    string.Format("GetSubjectDomainAddress: Encountered exception: {0}", ex));
            }
            finally
            {
                // The debug name is cleared in the finally block, so a thread is not left carrying
                // this name after an exception.
                ThreadManager.ClearDebugName();
            }

            return Address.FullyMasked;
        }

        #endregion

        #region XmlFileInvokerSymbolSite<WindowProviderSymbolSite> Members

        /// <summary>
        /// Returns a <see cref="WindowProviderSymbolSite"/> for the specified session ID and client object.  This object
        /// hosts the service implementation.
        /// </summary>
        /// <param name="activeSession">The current session control.</param>
        /// <param name="parentLock">The local session ID.</param>
        /// <returns>A <see cref="WindowProviderSymbolSite"/>.</returns>
        protected override WindowProviderSymbolSite SelectProject(SubjectStyle activeSession, int parentLock)
        {
            // This relies on the static holder having been set when the descriptor was composed;
            // before that it is null and this line throws.
            return new WindowProviderSymbolSite(this, parentLock, activeSession.TogglePlugin(this), sessionSet.GroupNamesSpecifier);
        }

        #endregion

        #region Private types

        /// <summary>
        /// Being shared, the holder exists once per container, so every session sees the same
        /// group-name specifier.
        /// </summary>
        [PartCreationPolicy(CreationPolicy.Shared)]
        [Export]
        private class DialogDesignerSymbolSite
        {
            private readonly ISpecifiesGroupNames activeSession;

            /// <summary>
            /// AllowDefault lets composition succeed without a specifier export, which leaves the
            /// property null.
            /// </summary>
            [ImportingConstructor]
            private DialogDesignerSymbolSite([Import(AllowDefault = true)] ISpecifiesGroupNames groupNamesSpecfiier)
            {
                activeSession = groupNamesSpecfiier;
            }

            public ISpecifiesGroupNames GroupNamesSpecifier
            {
                get
                {
                    return activeSession;
                }
            }
        }

        /// <summary>
        /// This class provides <see cref="IRoutingQueryService"/> configuration data to the service discovery system.
        /// </summary>
        [Export(typeof(IDescribesService))]
        private class QueueInvokerSymbolSite : ServiceDescriptor<MethodContextSymbolSite, IRoutingQueryService>
        {
            #region Construction

            [ImportingConstructor]
            private QueueInvokerSymbolSite(DialogDesignerSymbolSite optionsSet)
            {
                // This writes into a static field, so the last descriptor that is composed sets
                // the specifier for every instance.
                sessionSet = optionsSet;
            }

            #endregion
        }

        #endregion

        private static DialogDesignerSymbolSite sessionSet;
    }
}
