using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;

namespace PRIRORA.BulkIO.GenericControl
{
    /// <summary>
    /// Interpretation of an object that has a Bulk IO connection to cards
    /// fundamental to our core package.
    /// </summary>
    public interface ILooksUpSubHost
    {
        /// <summary>
        /// Allows a user to look up using the format known by the <see cref="PRIRORA.NetworkTypes.FunctionId"/> class.
        /// </summary>
        SubHost LookupSubHost(AssignerRegularity regularity);
    }
}
