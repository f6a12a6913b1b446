/*
 * Hosts the auto-route query service: under WCF each client session gets its own instance, which
 * handles one call at a time. The base class receives the service name and a shared trace source.
 * EnableDevice builds the ActivatorLayoutEditorSerializer objects bound to this service, and
 * GetSubjectName maps a subject to its domain name.
 */
using System;
using System.ComponentModel.Composition;
using System.ServiceModel;
using PRIRORA.RemotingFramework;
using PRIRORA.Routing.Remote;
using PRIRORA.Routing.Remote.Querying;
using PRIRORA.RoutingEngine.ClientServices.Querying;
using PRIRORA.Severity;

namespace RoutingEngine.ClientServices
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, ConcurrencyMode = ConcurrencyMode.Single)]
    internal sealed class ActionInvokerEditorSerializer : XmlFileDictionaryEditorSerializer<ActivatorLayoutEditorSerializer>,
                                                 IAutoRouteQueryService
    {
        public ActionInvokerEditorSerializer()
            : base("AutoRouteQueryService", _traceSource)
        {
        }

        /// <summary>
        /// Static, so it already exists when a constructor passes it to the base class, and every
        /// instance logs to the same source.
        /// </summary>
        private static readonly SeverityTraceSource _traceSource = new SeverityTraceSource("AutoRouteQueryService");

        protected override ActivatorLayoutEditorSerializer EnableDevice(SubjectStyle subjectStyle, int apiCallDurationMs)
        {
            return new ActivatorLayoutEditorSerializer(this, apiCallDurationMs);
        }

        /// <summary>
        /// Yields null instead of throwing when ConvertSubjectToDomain returns null.
        /// </summary>
        String IAutoRouteQueryService.GetSubjectName(Subject subject)
        {
            return ConvertSubjectToDomain(subject)?.Name;
        }

        #region Description

        /// <summary>
        /// The MEF export lets a composition container discover this service.
        /// </summary>
        [Export(typeof(IDescribesService))]
        private class Descriptor : ServiceDescriptor<ActionInvokerEditorSerializer, IAutoRouteQueryService>
        {
        }
        #endregion
    }
}
