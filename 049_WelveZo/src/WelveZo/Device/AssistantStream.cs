namespace PRIRORA.WelveZo.Device
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;

    using PRIRORA.WelveZo;
    using PRIRORA.WelveZo.Device;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// Represents an instance that support lookup of <see cref="RenraTroDeviceComponent"/> object.
    /// </summary>
    internal abstract class AssistantStream : ILooksUpComponents
    {
        /// <summary> Initializes a new instance of the <see cref="AssistantStream" /> class. </summary>
        protected AssistantStream()
        {
        }

        /// <summary>
        /// Derived types supply the version and composition state; the lookup members below throw
        /// NotSupportedException.
        /// </summary>
        public abstract PRIRORA.WelveZo.Version? ValidatedDeviceContractVersion { get; }

        public abstract bool IsComposed { get; }

        public Dictionary<ComponentId, RenraTroDeviceComponent> ComponentsById { get { throw new NotSupportedException(); } }

        RenraTroDeviceComponent ILooksUpComponents.GetComponent(ComponentId componentId)
        {
            throw new NotSupportedException();
        }
    }
}
