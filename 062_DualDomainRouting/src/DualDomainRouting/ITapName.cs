namespace DualDomainRouting
{
    using PRIRORA.DualDomainRouting.Reporting;

    /// <summary>
    /// Abstract base class implementing <see cref="IReportsDualDomainResourcesUsage"/>.
    /// </summary>
    internal abstract class DualDomainResourcesUsageReporterBase : IReportsDualDomainResourcesUsage
    {
        /// <inheritdoc />
        public abstract event System.EventHandler UsageChanged;

        /// <summary>
        /// Prevents a default instance of the <see cref="DualDomainResourcesUsageReporterBase"/> class from being created.
        /// </summary>
        protected DualDomainResourcesUsageReporterBase()
        {
        }

        /// <summary>
        /// Not implemented.
        /// </summary>
        /// <exception cref="System.NotSupportedException">Always thrown.</exception>
        ResourcesUsage IReportsDualDomainResourcesUsage.Usage
        {
            get
            {
                // Usage is implemented explicitly, so it is reachable only through the interface,
                // and reading it from a subclass that does not provide its own implementation
                // always throws.
                throw new System.NotSupportedException();
            }
        }
    }
}
