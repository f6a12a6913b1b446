using System.ServiceModel;

using PRIRORA.NetworkTypes;

namespace PRIRORA.SolraLor.Remote.Logicals
{
    /// <summary>
    ///     Provides mechanisms to query the <see cref="Logicals.LogicalDevice"/>s
    /// </summary>
    [ServiceContract]
    public interface IQueriesLogicals
    {
        /// <summary>
        ///     Gets the current service version for compatibility checking
        /// </summary>
        [OperationContract]
        int QueriesLogicalsVersion();

        /// <summary>
        ///     Returns the SolraLor <see cref="Address"/> of <see cref="LogicalDevice"/> satisfying a query
        /// </summary>
        [OperationContract]
        Address[] GetLogicals(string[] filterTagNames, bool invertFilter, PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle ioStyle);
    }
}
