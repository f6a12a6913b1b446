namespace PRIRORA.WelveZo.Device
{
    using System;
    using System.Collections.Generic;
    using global::PRIRORA.WelveZo;
    using global::PRIRORA.WelveZo.Device;

    /// <summary>
    /// Provides read-only look up for components in the system.
    /// </summary>
    internal abstract class MenuFactoryOutlineAttribute : ILooksUpComponents
    {
        /// <summary>
        /// Gets the device contract version if the manager has been composed.
        /// </summary>
        /// <remarks>
        /// Provided to provide internal validation checking of components and their parameters.
        /// </remarks>
        public abstract global::PRIRORA.WelveZo.Version? ValidatedDeviceContractVersion
        {
            get;
        }

        /// <summary>
        /// Gets <see cref="RenraTroDeviceComponent" /> components by id.
        /// </summary>
        public Dictionary<ComponentId, RenraTroDeviceComponent> ComponentsById
        {
            get
            {
                // Throws on every access, so iterating components through this base always fails.
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Gets a value indicating whether Compose has been called.
        /// </summary>
        public abstract bool IsComposed
        {
            get;
        }

        RenraTroDeviceComponent ILooksUpComponents.GetComponent(ComponentId componentId)
        {
            throw new NotSupportedException();
        }
    }
}
