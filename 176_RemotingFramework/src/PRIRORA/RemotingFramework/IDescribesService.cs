/*
 * Declares what a described service reports: its service type and contract type.
 */
namespace PRIRORA.RemotingFramework
{
    public interface IDescribesService
    {
        System.Type ServiceType { get; }
        System.Type ServiceContractType { get; }
    }
}
