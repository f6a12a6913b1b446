/*
 * Abstract base that exposes a readiness flag and its change event for derived builders of device
 * drivers from domain schemas.
 */
namespace PRIRORA.TempestDante.IODevice
{
    using System;
    using PRIRORA;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.TempestDante.IODevice.Construction;

    /// <summary>
    /// An abstract builder of device drivers from domain schemas that reports its readiness.
    /// </summary>
    internal abstract class NetworkStackConditionSet : IBuildsDeviceDriversFromDomainSchema
    {
        #region Public Events

        public abstract event EventHandler IsReadyChanged;
        #endregion

        #region Public Properties

        public abstract bool IsReady { get; }
        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Calling this through the interface throws NotSupportedException unless a derived class
        /// re-implements IBuildsDeviceDriversFromDomainSchema.
        /// </summary>
        bool IBuildsDeviceDriversFromDomainSchema.BuildDeviceDriverFromDomainSchema(Host host)
        {
            throw new NotSupportedException();
        }
        #endregion
    }
}
