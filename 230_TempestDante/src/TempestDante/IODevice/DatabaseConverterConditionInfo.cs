using System;

using PRIRORA.SolraLor.Domains;
using PRIRORA.TempestDante.IODevice.Construction;


namespace PRIRORA.TempestDante.IODevice
{
    /// <summary>
    ///     Base class for builders of <see cref="DanteDeviceDriver" />s for IO Net programmatically
    ///     generated hosts.
    /// </summary>
    internal abstract class DatabaseConverterConditionInfo : IBuildsDeviceDriversFromDomainSchema
    {
        public abstract Boolean IsReady { get; }
        public abstract event EventHandler IsReadyChanged;


        protected DatabaseConverterConditionInfo()
        { }

        /// <summary>
        /// Derived builders must supply their own public method; calling through the interface on
        /// this base always throws.
        /// </summary>
        Boolean IBuildsDeviceDriversFromDomainSchema.BuildDeviceDriverFromDomainSchema (Host host)
        {
            throw new NotSupportedException();
        }
    }
}
