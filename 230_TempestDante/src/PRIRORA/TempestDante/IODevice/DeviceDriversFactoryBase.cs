using System;
using PRIRORA.SolraLor.Domains;
using PRIRORA.TempestDante.IODevice.Construction;

namespace PRIRORA.TempestDante.IODevice
{
    /// <summary>
    /// Base class from which domain schema and browse-based device driver factories are derived.
    /// </summary>
    internal abstract class DeviceDriversFactoryBase : IBuildsDeviceDriversFromDomainSchema
    {
        protected DeviceDriversFactoryBase()
        {
        }

        /// <summary>
        /// This class only supplies readiness; a derived type must provide its own building, or
        /// this throws.
        /// </summary>
        bool IBuildsDeviceDriversFromDomainSchema.BuildDeviceDriverFromDomainSchema(Host hostDomain)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Concrete instances will report through this property whether or not they are ready.
        /// </summary>
        public abstract bool IsReady
        {
            get;
        }

        public abstract event EventHandler IsReadyChanged;
    }
}
