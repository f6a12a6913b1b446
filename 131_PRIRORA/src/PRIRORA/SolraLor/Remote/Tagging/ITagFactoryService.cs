using System.ServiceModel;
using PRIRORA.NetworkUtils.Platform;

namespace PRIRORA.SolraLor.Remote.Tagging
{
    /// <summary>
    ///     Defines what the TagFactory Service provides to external clients
    /// </summary>    
    [ServiceContract(
             Namespace = "http://PRIRORA.Tagging",
             Name = "TagFactoryService")
    ]
    public interface ITagFactoryService : IKeepAlive
    {
        /// <summary>
        ///     Gets the current service version for compatibility checking
        /// </summary>
        [OperationContract]
        int TagFactoryServiceVersion();

        /// <summary>
        ///     Creates a new <see cref="SolraLor.Tagging.GlobalTag"/> and adds it to the SolraLor
        /// </summary>
        [OperationContract]
        bool CreateGlobalTag(string name, bool isTopLevel);
        
        /// <summary>
        ///     Destroys a <see cref="SolraLor.Tagging.GlobalTag"/> and removes it from the SolraLor
        /// </summary>
        [OperationContract]
        bool DeleteGlobalTag(string tagName);

        /// <summary>
        /// Exposed as a WCF operation, so renaming this method or changing its parameters changes
        /// the contract that existing clients bind to. The bool result is all a caller gets back to
        /// learn whether the move succeeded.
        /// </summary>
        [OperationContract]
        bool MoveGlobalTag(string tagName, int newIndex);

        /// <summary>
        /// The two flags choose which tag levels get ordered, top-level tags and general-level
        /// tags, and either can be set independently.
        /// </summary>
        [OperationContract]
        bool SortGlobalTags(bool orderTopLevelTags, bool orderGeneralLevelTags);
    }
}
