using System.ServiceModel;
using PRIRORA.SolraLor;
using PRIRORA.NetworkUtils.Platform;
using PRIRORA.NetworkTypes;

namespace PRIRORA.SolraLor.Remote.Tagging
{
    /// <summary>
    ///     Provides mechanisms to dynamically associate and de-associate global tags 
    ///     with SolraLor <see cref="Address"/>es
    /// </summary>
    [ServiceContract(
         Namespace="http://PRIRORA.Tagging",
         Name = "TaggingService")
    ]
    public interface ITaggingService : IKeepAlive
    {
        /// <summary>
        ///     Gets the current service version for compatibility checking
        /// </summary>
        [OperationContract]
        int TaggingServiceVersion();
        
        /// <summary>
        ///     Adds a global tag to the <see cref="IONetworkDomain.IDomainTags"/> of the specified <see cref="Address"/>
        /// </summary>
        /// <param name="tagName">Name of the "pre-exisitng" <see cref="SolraLor.Tagging.GlobalTag"/> will be associated to the specified <see cref="Address"/></param>
        [OperationContract]
        bool AddGlobalTagToDomain(string tagName, Address address);

        /// <summary>
        ///     Removes a global tag from the <see cref="IONetworkDomain.IDomainTags"/> of the specified <see cref="Address"/>
        /// </summary>
        /// <param name="tagName">Name of the "pre-exisitng" <see cref="SolraLor.Tagging.GlobalTag"/> will be dissociated from the specified <see cref="Address"/></param>
        [OperationContract]
        bool RemoveGlobalTagFromDomain(string tagName, Address address);
    }
}
