/*
 * Partial base for component lookups. Both ILooksUpComponents members throw NotSupportedException,
 * and derived classes supply only the validated contract version and whether composition has
 * happened.
 */
using System;

namespace PRIRORA.WelveZo.Device
{
	internal abstract class ComponentLookupBase : PRIRORA.WelveZo.Device.ILooksUpComponents
	{
		#region Implementation of ILooksUpComponents

		public System.Collections.Generic.Dictionary<PRIRORA.WelveZo.ComponentId, PRIRORA.WelveZo.Device.RenraTroDeviceComponent> ComponentsById
		{
			get { throw new NotSupportedException(); }
		}

		/// <summary>
		/// Because this is an explicit implementation, the throwing GetComponent is reached only
		/// through an ILooksUpComponents reference.
		/// </summary>
		PRIRORA.WelveZo.Device.RenraTroDeviceComponent PRIRORA.WelveZo.Device.ILooksUpComponents.GetComponent(PRIRORA.WelveZo.ComponentId componentId)
		{
			throw new System.NotSupportedException();
		}

		#endregion

		#region Abstract Members

			public abstract PRIRORA.WelveZo.Version? ValidatedDeviceContractVersion { get; }
		
		public abstract bool IsComposed { get; }
		
		#endregion
	}
}
