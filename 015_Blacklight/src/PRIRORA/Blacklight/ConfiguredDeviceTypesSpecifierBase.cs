/*
 * Abstract base for ISpecifiesConfiguredDeviceTypes: subclasses must supply the change event,
 * while the explicitly implemented port-number-to-device-type map throws NotSupportedException
 * when read.
 */
using System;
using System.Collections.Generic;
using PRIRORA.NetworkTypes.IODevice;

namespace PRIRORA.Blacklight
{
	internal
	abstract
	class
	ConfiguredDeviceTypesSpecifierBase
	: ISpecifiesConfiguredDeviceTypes
	{
		public
	abstract
	event
	EventHandler
		DeviceTypesByPortNumberChanged;
	
		Dictionary<uint, BlacklightDeviceType>
	ISpecifiesConfiguredDeviceTypes.DeviceTypeByPortNumber
		{
			get
			{
				throw new
	NotSupportedException();
			}
		}
	
		protected
		ConfiguredDeviceTypesSpecifierBase ()
		{
		}
	}
	
}
