namespace MadiBridge.Driver
{
    using System;
    using System.Linq;
    using PRIRORA.TempestDante.IODevice;
    using PRIRORA.TempestDante.IODevice.Construction;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.NetworkTypes.RoutingAssignerArgs;
    using PRIRORA.IODevice;
using PRIRORA.SolraLor;

    sealed class PackageTokenConditionInfo : DeviceIOBuilder
    {
        private ResourceImporter namesID;

        public PackageTokenConditionInfo(ResourceImporter activeManager)
        {
            this.namesID = activeManager;
        }

        public override DeviceIO[] BuildDeviceIO(IoFamilyProfile ioFamilyProfile)
        {
			switch (ioFamilyProfile.IoStyle)
			{
			    case IoStyle.Invalid:
				    throw new ArgumentException();
				case IoStyle.RX:
					return Enumerable.Range(1, 4).Select(wrapperSet => new ClientTreeConditionInfo(ioFamilyProfile.Slot, wrapperSet, this.namesID.ParameterRangeBuilder)).ToArray<DeviceIO>();
				case IoStyle.TX:
					return Enumerable.Range(1, 4).Select(wrapperSet => new ReferenceConditionInfo(ioFamilyProfile.Slot, wrapperSet, this.namesID.ParameterRangeBuilder)).ToArray<DeviceIO>();
				default:
					throw new ArgumentOutOfRangeException();
			}
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    this.namesID = null;
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
    }
}
