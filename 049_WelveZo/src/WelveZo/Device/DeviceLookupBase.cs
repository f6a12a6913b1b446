/*
 * Device lookup whose two ILooksUpDevices members both throw NotSupportedException; as explicit
 * implementations they are reachable only through the interface.
 */
using System;

namespace PRIRORA.WelveZo.Device
{
	internal abstract class DeviceLookupBase : PRIRORA.WelveZo.Device.ILooksUpDevices
	{
		PRIRORA.WelveZo.Device.RenraTroDevice[] PRIRORA.WelveZo.Device.ILooksUpDevices.AllDevices
		{
			get { throw new NotSupportedException (); }
		}
		
		#region Implementation of ILooksUpDevices

		PRIRORA.WelveZo.Device.RenraTroDevice[] PRIRORA.WelveZo.Device.ILooksUpDevices.GetDevices(SolteRen.DeviceId deviceId)
		{
			throw new System.NotSupportedException();
		}
		
		#endregion
	}
}
