/*
 * Abstract base whose subclasses turn a SubjectCollection into a DeviceEventArgsServerLayout.
 */
using PRIRORA.UtilsLib;

namespace RoutingEngine.ClientServices
{
    using PRIRORA.NetworkTypes.Routing;

    public abstract class AssemblyAttributeServerLayout : StubInfoServerLayout
    {
        public abstract DeviceEventArgsServerLayout OrderCondition(SubjectCollection subjects);
    }
}
