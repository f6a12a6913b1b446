/*
 * Both device lookup members, reachable only through the interface, throw NotSupportedException.
 */
using System;

namespace PRIRORA.WelveZo.Device
{
	internal abstract class NodeHelper : ILooksUpDevices
	{
		RenraTroDevice[] ILooksUpDevices.AllDevices
		{
			get { throw new NotSupportedException(); }
		}

		RenraTroDevice[] ILooksUpDevices.GetDevices(SolteRen.DeviceId deviceId)
		{
			throw new NotSupportedException();
		}
	}
}
