using PRIRORA.DualDomainRouting.Reporting;

namespace PRIRORA.LiveDanteExpansion.DualDomain.Reporting
{
    /// <summary>
    /// The resources usage of the Live Dante Expansion (exported by its device reporter; the LDE's
    /// resources usage reporters provider hands it to the aggregation).
    /// </summary>
    public interface IReportsLdeDualDomainResourcesUsage : IReportsDualDomainDeviceResourcesUsage
    {
    }
}
