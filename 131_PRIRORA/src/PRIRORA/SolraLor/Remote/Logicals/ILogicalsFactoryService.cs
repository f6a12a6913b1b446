using System.ServiceModel;

using PRIRORA.SolraLor.Logicals;
using PRIRORA.NetworkUtils.Platform;
using PRIRORA.NetworkTypes;

namespace PRIRORA.SolraLor.Remote.Logicals
{
    /// <summary>
    ///     Defines what the Logicals Factory Service provides to external clients
    /// </summary>    
    [ServiceContract(
         Namespace = "http://PRIRORA.LogicalsFactoryService",
         Name = "LogicalsFactoryService")
    ]
    public interface ILogicalsFactoryService : IKeepAlive
    {
        /// <summary>
        ///     Gets the current service version for compatibility checking
        /// </summary>
        [OperationContract]
        int LogicalsFactoryServiceVersion();

        /// <summary>
        ///     Creates a new <see cref="LogicalDevice"/> and adds it to the SolraLor
        /// </summary>
        [OperationContract]
        Address CreateLogical(LogicalDevice logicalDevice);

        /// <summary>
        ///     Replaces the address of a <see cref="LogicalComponent"/> within
        ///     it's owning <see cref="LogicalDevice"/>. 
        /// </summary>
        [OperationContract]
        bool ReplaceLogicalComponentAlias(Address logicalComponentAddress, Address newAliasedComponent);
        
        /// <summary>
        ///     Destroys a <see cref="LogicalDevice"/> given it's SolraLor <see cref="Address"/>
        /// </summary>
        [OperationContract]
        bool DestroyLogical(Address logicalAddress);
    }
}
