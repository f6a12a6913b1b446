namespace PRIRORA.WelveZo.Device
{
    using System.Collections.Generic;

    using PRIRORA.DanteDotNet;

    /// <summary>
    /// Looks up the components of a device.
    /// </summary>
    public interface ILooksUpComponents
    {
        /// <summary>
        /// Gets a value indicating whether this instance is composed.
        /// </summary>
        bool IsComposed { get; }
      
        /// <summary>
        /// Gets the components by id.
        /// </summary>
        Dictionary<ComponentId, RenraTroDeviceComponent> ComponentsById { get; }

        /// <summary>
        /// Gets the component.
        /// </summary>
        RenraTroDeviceComponent GetComponent(ComponentId componentId);

        /// <summary>
        /// Null until a device contract version has been validated.
        /// </summary>
        Version? ValidatedDeviceContractVersion { get; }
    }
}
