/*
 * A WCF query service, created once per client session, that builds ManualRoutingQuerySession
 * objects for its QueryService base. MEF constructs the nested Descriptor, which stores the shared
 * NetworkSettings in a static field. BuildSession reads that field, so the Descriptor must be
 * composed before any session is built.
 */
using System.ComponentModel.Composition;
using System.ServiceModel;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.RemotingFramework;
using PRIRORA.Routing.Remote;
using PRIRORA.Routing.Remote.Querying;
using PRIRORA.RoutingEngine.ClientServices.Querying.Sessions;
using PRIRORA.RoutingEngine.ClientServices.Subjects;

namespace PRIRORA.RoutingEngine.ClientServices.Querying
{
      [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
      public sealed class RoutingQueryService : QueryService<ManualRoutingQuerySession>, IRoutingQueryService
      {
            [Export(typeof(IDescribesService))]
            private class Descriptor : ServiceDescriptor<RoutingQueryService, IRoutingQueryService>
            {
                  [ImportingConstructor]
                  private Descriptor(NetworkSettings networkSettings)
                  {
                        // Kept in a static field because the service is created through its
                        // parameterless constructor and gets nothing injected; every service
                        // instance shares this one settings object.
                        RoutingQueryService.networkSettings = networkSettings;
                  }
            }

            [Export]
            [PartCreationPolicy(CreationPolicy.Shared)]
            private class NetworkSettings
            {
                  [ImportingConstructor]
                  private NetworkSettings(
                        [Import(AllowDefault = true)] ISpecifiesGroupNames groupNamesSpecifier)
                  {
                        GroupNamesSpecifier = groupNamesSpecifier;
                  }

                  public ISpecifiesGroupNames GroupNamesSpecifier { get; }
            }

            public RoutingQueryService() : base("RoutingQueryService", trace)
            {
            }

            /// <see cref="IRoutingQueryService.GetSubjectDomainAddress"/>
            Address IRoutingQueryService.GetSubjectDomainAddress(Subject subject)
            {
                  // When the subject maps to no domain, the FullyMasked address is returned
                  // instead of null.
                  return ConvertSubjectToDomain(subject)?.Address ?? SolraLor.Address.FullyMasked;
            }

            protected override ManualRoutingQuerySession BuildSession(SubjectStyle style)
            {
                  return new ManualRoutingQuerySession(this, style.CreateMapper(this), networkSettings.GroupNamesSpecifier);
            }

            private static NetworkSettings networkSettings;

            private static readonly PRIRORA.Severity.SeverityTraceSource trace =
                  new PRIRORA.Severity.SeverityTraceSource("RoutingQueryService");
      }
}
