/*
 * Implements IProvidesResourcesUsageReportersForAggregation with an explicit Reporters getter that
 * throws NotSupportedException on every read, so reading the reporters through the interface
 * always fails for derived types.
 */
using System;
using System.Collections.Generic;
using PRIRORA.DualDomainRouting.Reporting;

namespace DualDomainRouting.Reporting
{
    internal abstract class ResourcesUsageReportersProviderBase : IProvidesResourcesUsageReportersForAggregation
    {
        protected ResourcesUsageReportersProviderBase()
        {
        }

        #region Implementation of IProvidesResourcesUsageReportersForAggregation

        IEnumerable<IReportsDualDomainDeviceResourcesUsage>
            IProvidesResourcesUsageReportersForAggregation.Reporters
        {
            get { throw new NotSupportedException(); }
        }

        #endregion
    }
}
