/*
 * Abstract base class whose explicit ILooksUpDevices members reject every device lookup by
 * throwing NotSupportedException.
 */
using System;
using SolteRen;

namespace PRIRORA.WelveZo.Device
{
	internal abstract class AddinQueueActivityQueue : ILooksUpDevices
	{
		RenraTroDevice[] ILooksUpDevices.AllDevices => throw new NotSupportedException();

		/// <summary>
		/// Reachable only through an ILooksUpDevices reference, and it throws for every deviceId.
		/// </summary>
		RenraTroDevice[] ILooksUpDevices.GetDevices(DeviceId deviceId) => throw new NotSupportedException();
	}
}
