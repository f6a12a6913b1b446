/*
 * Gives driver factories a fixed classification, set once in the constructor, and a DeviceType
 * equal to typeof(TDevice); TDevice has no constraint, so any type argument compiles.
 */
using System;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;

namespace PRIRORA.SB_32_24.Driver
{
	internal abstract class DeviceDriverFactoryBase<TDevice> : DeviceDriverFactory
	{
		private readonly DanteDeviceClassification classification;
		
		protected DeviceDriverFactoryBase(DanteDeviceClassification classification)
		{
			this.classification = classification;
		}
		
		public override DanteDeviceClassification DeviceClassification { get { return classification; } }
		public override Type DeviceType { get { return typeof(TDevice); } }
	}
}
