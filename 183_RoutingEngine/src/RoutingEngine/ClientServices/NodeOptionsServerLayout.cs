using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;

namespace RoutingEngine.ClientServices
{
    /// <summary>
    ///     A domain factory for default subject types.
    /// </summary>
    /// <param name="routingSubject">
    ///     The subject from which to create the domain.
    /// </param>
    /// <returns>
    ///     A domain that is created from the provided subject.
    /// </returns>
    /// <seealso cref="OrderingWindowServerLayout"/>
    /// <seealso cref="PluginAttributeServerLayout"/>
    public delegate Domain NodeOptionsServerLayout(RoutingSubject routingSubject);
}
