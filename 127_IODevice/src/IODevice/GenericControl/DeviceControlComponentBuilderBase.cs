/*
 * The abstract base's Build always throws NotSupportedException. Build is not virtual, so a
 * derived builder cannot override it and only replaces it by hiding it or by re-implementing the
 * interface.
 */
using System;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using PRIRORA.IODevice;
using PRIRORA.IODevice.GenericControl;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.UtilsLib;

namespace PRIRORA.IODevice.GenericControl
{
    internal abstract class DeviceControlComponentBuilderBase : IBuildsDeviceControlComponent
    {
        protected DeviceControlComponentBuilderBase()
        {
        }

        public IDeviceControlComponent Build(AssignerRegularity regularity, int regular)
        {
            throw new NotSupportedException();
        }
    }
}
