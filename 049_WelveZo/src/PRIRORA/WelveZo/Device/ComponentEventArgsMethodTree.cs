/*
 * Implements the device lookup interface explicitly, and both the device list and the lookup by
 * identifier throw NotSupportedException on every call.
 */
using System;
using SolteRen;

namespace PRIRORA.WelveZo.Device
{
	/// <summary>
	/// Represents and empty device list.
	/// </summary>
	internal abstract class ComponentEventArgsMethodTree : ILooksUpDevices
	{
		#region Overrides of ILooksUpDevices

		RenraTroDevice[] ILooksUpDevices.AllDevices => throw new NotSupportedException();

		RenraTroDevice[] ILooksUpDevices.GetDevices(DeviceId outputCollection)
		{
			throw new NotSupportedException();
		}

		#endregion
	}
}
