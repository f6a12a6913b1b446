/*
 * Abstract base for the reporter-provider interface, but reading Reporters through that interface
 * throws NotSupportedException, so a DomainRegistryTree built with one fails in its constructor.
 */
using System;
using System.Collections.Generic;
using PRIRORA.DualDomainRouting.Reporting;

namespace DualDomainRouting
{
    internal abstract class VectorTypeRegistryTree : IProvidesResourcesUsageReportersForAggregation
    {
        #region implemented interface members

        IEnumerable<IReportsDualDomainDeviceResourcesUsage> IProvidesResourcesUsageReportersForAggregation.Reporters
        {
            get
            {
                throw new NotSupportedException();
            }
        }
        #endregion
    }
}
