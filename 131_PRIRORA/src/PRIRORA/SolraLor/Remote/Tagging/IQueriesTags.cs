using System.ServiceModel;
using PRIRORA.SolraLor.Tagging;

namespace PRIRORA.SolraLor.Remote.Tagging
{
    /// <summary>
    ///     Provides mechanisms to query the <see cref="TagBase"/>s
    /// </summary>
    [ServiceContract]
    public interface IQueriesTags
    {
        /// <summary>
        ///     Gets the current service version for compatibility checking
        /// </summary>
        [OperationContract]
        int QueriesTagsVersion();

        /// <summary>
        ///     Returns all defined <see cref="GlobalTag"/>s
        /// </summary>
        [OperationContract]
        GlobalTag[] GetGlobalTags();
    }
}
