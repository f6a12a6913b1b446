/*
 * Abstract base whose explicit Reporters implementation throws NotSupportedException on every
 * access through the aggregation interface.
 */
using System.Collections.Generic;
using PRIRORA.DualDomainRouting.Reporting;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Routing;

namespace PRIRORA.DualDomainRouting
{
    internal abstract class ProcessProvider : IProvidesResourcesUsageReportersForAggregation
    {
        IEnumerable<IReportsDualDomainDeviceResourcesUsage>IProvidesResourcesUsageReportersForAggregation.Reporters => throw new System.NotSupportedException();
    }
}
