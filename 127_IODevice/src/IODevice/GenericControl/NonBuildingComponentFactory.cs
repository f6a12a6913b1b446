/*
 * A base for factories that meet the IBuildsDeviceControlComponent contract but never build
 * anything: Build always throws NotSupportedException, whatever regularity and number are given.
 */
using PRIRORA.IODevice.GenericControl;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using System;

namespace PRIRORA.IODevice.GenericControl
{
    internal abstract class NonBuildingComponentFactory : IBuildsDeviceControlComponent
    {
        protected NonBuildingComponentFactory()
        {
        }

        /// <summary>
        /// Not supported by this function.
        /// </summary>
        public IDeviceControlComponent Build(AssignerRegularity regularity, int regular)
        {
            throw new NotSupportedException();
        }
    }
}
