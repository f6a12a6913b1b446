/*
 * Abstract implementations of the component and device lookup interfaces in which each implemented
 * member throws NotSupportedException; ComponentLookupStub leaves ValidatedDeviceContractVersion
 * and IsComposed abstract for subclasses.
 */
namespace PRIRORA.WelveZo.Device
{
	internal abstract class ComponentLookupStub : PRIRORA.WelveZo.Device.ILooksUpComponents
	{
		public System.Collections.Generic.Dictionary<PRIRORA.WelveZo.ComponentId, PRIRORA.WelveZo.Device.RenraTroDeviceComponent> ComponentsById
		{
			get
			{
				throw new System.NotSupportedException();
			}
		}

		public abstract System.Nullable<PRIRORA.WelveZo.Version> ValidatedDeviceContractVersion
		{
			get;
		}

		public abstract bool IsComposed
		{
			get;
		}

		protected ComponentLookupStub()
		{
		}

		/// <summary>
		/// Explicit implementation, reachable only through an ILooksUpComponents reference; it
		/// always throws.
		/// </summary>
		PRIRORA.WelveZo.Device.RenraTroDeviceComponent PRIRORA.WelveZo.Device.ILooksUpComponents.GetComponent(PRIRORA.WelveZo.ComponentId componentId)
		{
			throw new System.NotSupportedException();
		}
	}

	internal abstract class DeviceLookupStub : PRIRORA.WelveZo.Device.ILooksUpDevices
	{
		/// <summary>
		/// Both DeviceLookupStub members are explicit and always throw, so a subclass gets no
		/// working lookup from here.
		/// </summary>
		PRIRORA.WelveZo.Device.RenraTroDevice[] PRIRORA.WelveZo.Device.ILooksUpDevices.AllDevices
		{
			get
			{
				throw new System.NotSupportedException();
			}
		}

		protected DeviceLookupStub()
		{
		}

		PRIRORA.WelveZo.Device.RenraTroDevice[] PRIRORA.WelveZo.Device.ILooksUpDevices.GetDevices(SolteRen.DeviceId deviceId)
		{
			throw new System.NotSupportedException();
		}
	}
}
