/*
 * Gives subclasses the component lookup interface: ComponentsById and GetComponent throw
 * NotSupportedException, while ValidatedDeviceContractVersion and IsComposed stay abstract for
 * each subclass to supply.
 */
using System;
using System.Collections.Generic;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Device;

namespace PRIRORA.WelveZo.Device
{
    internal abstract class FileSiteDriveConverter : ILooksUpComponents
    {
        #region ILooksUpComponents

        public Dictionary<ComponentId, RenraTroDeviceComponent> ComponentsById
        {
            get { throw new NotSupportedException(); }
        }

        RenraTroDeviceComponent ILooksUpComponents.GetComponent(ComponentId componentId)
        {
            throw new NotSupportedException();
        }

        public abstract PRIRORA.WelveZo.Version? ValidatedDeviceContractVersion { get; }

        public abstract bool IsComposed { get; }

        #endregion ILooksUpComponents
    }
}
