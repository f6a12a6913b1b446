namespace PRIRORA.WelveZo.Device
{
    using System;
    using System.Collections.Generic;
    using PRIRORA.WelveZo;
    using PRIRORA.WelveZo.Device;
    using Version = PRIRORA.WelveZo.Version;

    /// <summary>
    ///   Base class for the Component Lookup System that supports none of the lookup operations.
    /// </summary>
    internal abstract class LooksUpComponentsBase : ILooksUpComponents
    {
        #region Implemented Interfaces

        #region ILooksUpComponents

        /// <summary>
        ///   Gets a Dictionary of Component Identifier against Component for all Components in the System;
        ///   not supported.
        /// </summary>
        public Dictionary<ComponentId, RenraTroDeviceComponent> ComponentsById
        {
            get
            {
                // Unlike GetComponent, this property is public, so it can be reached without
                // casting to the interface, and it still always throws.
                throw new NotSupportedException();
            }
        }

        /// <summary>
        ///   Gets the Component identified by the identifier specified; not supported.
        /// </summary>
        RenraTroDeviceComponent ILooksUpComponents.GetComponent(ComponentId componentId)
        {
            // Explicit implementation hides the method from the class surface; only calls through
            // the interface reach it, and they always throw.
            throw new NotSupportedException();
        }

        /// <summary>
        ///   Gets the Contract Version for the Contract that has been negotiated with
        ///   all the Devices on the network.
        /// </summary>
        public abstract Version? ValidatedDeviceContractVersion { get; }

        /// <summary>
        /// Gets a value indicating whether the Component Lookup Service has been composed, or is otherwise complete.
        /// </summary>
        public abstract bool IsComposed { get; }

        #endregion

        #endregion
    }
}
