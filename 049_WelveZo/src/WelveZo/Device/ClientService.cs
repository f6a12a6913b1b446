/*
 * Stub ILooksUpDevices implementation in which both lookup members throw NotSupportedException
 * when reached through the interface.
 */
using System;
using SolteRen;
using PRIRORA.WelveZo.Device;
namespace PRIRORA.WelveZo.Device
{
	internal abstract class ClientService : ILooksUpDevices
	{
		RenraTroDevice[] ILooksUpDevices.AllDevices
		{
			get
			{
				throw new NotSupportedException();
			}
		}

		RenraTroDevice[] ILooksUpDevices.GetDevices(DeviceId deviceId)
		{
			throw new NotSupportedException();
		}
	}

}
