using PRIRORA.SolraLor.Domains;

namespace PRIRORA.TempestDante.IODevice
{
    /// <summary>
    /// Base class for <see cref="PRIRORA.TempestDante.IODevice.Construction.IBuildsDeviceDriversFromDomainSchema"/>
    /// implementations that do not build device drivers from <see cref="Host">network host settings imported from the DBS</see>.
    /// </summary>
    internal abstract class DomainSchemaDeviceDriversBuilderBase : PRIRORA.TempestDante.IODevice.Construction.IBuildsDeviceDriversFromDomainSchema
    {
        /// <inheritdoc />
        public abstract bool IsReady { get; }

        /// <inheritdoc />
        public abstract event System.EventHandler IsReadyChanged;

        /// <summary>
        /// Protected so only derived builders can be created.
        /// </summary>
        protected DomainSchemaDeviceDriversBuilderBase() { }

        /// <summary>
        /// Explicit implementation so callers through the interface always get
        /// NotSupportedException, while subclasses supply readiness only.
        /// </summary>
        bool PRIRORA.TempestDante.IODevice.Construction.IBuildsDeviceDriversFromDomainSchema.BuildDeviceDriverFromDomainSchema(Host hostDomain) =>
            throw new System.NotSupportedException();
    }
}
