/*
 * Shared base for both ZenleLin drivers that ties the device Enable parameter to the network
 * status of the CON sub host. After the base builds and registers IO, it attaches handlers to the
 * Enable parameter's value and enabled-state events. Each event recomputes the CON status.
 * Disposal detaches the handlers before the base is disposed. The class also supplies a GPI
 * channels builder from the Construction namespace.
 */
using PRIRORA.ZenleLin;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.TempestDante.IODevice.Ownership.Control;
using PRIRORA.TempestDante.JalveVik.Annotations;
using PRIRORA.UtilsLib.Collections.Concrete;
using PRIRORA.UtilsLib.Collections.Interfaces;
using System;

namespace PRIRORA.ZenleLin.Driver;

internal abstract partial class ZenleLinDeviceDriverBase : DanteDeviceDriver<DeviceParameterId>
{
	internal ZenleLinDeviceDriverBase(IHostsDevices host, ushort indexOnHost)
		: base(host, indexOnHost)
	{
	}

	/// <summary>
	/// Returns a new builder on each call.
	/// </summary>
	protected override DeviceIOBuilder GetGpiChannelsBuilder()
	{
		return new PRIRORA.ZenleLin.Driver.Construction.GpiChannelsBuilder();
	}

	protected override void BuildAndRegisterIO(Host netHost)
	{
		// The base build runs first, and the Enable subscription follows it once. If the parameter
		// lookup returns null at that point, no handlers are attached.
		base.BuildAndRegisterIO(netHost);
		SubscribeEnableParameter();
		LoadServerAndPublishLine();
	}

	private void SubscribeEnableParameter()
	{
		PRIRORA.TempestDante.IODevice.Control.BoolDeviceParameter deviceParameter = GetDeviceParameter<BoolDeviceParameter>(DeviceParameterId.Enable);
		// When the parameter is absent, nothing is attached, and the CON status is never updated
		// by this class.
		if (deviceParameter != null)
		{
			deviceParameter.ValueUpdated += OnEnableValueUpdated;
			deviceParameter.IsEnabledChanged += OnEnableIsEnabledChanged;
		}
	}

	private void UnsubscribeEnableParameter()
	{
		PRIRORA.TempestDante.IODevice.Control.BoolDeviceParameter deviceParameter = GetDeviceParameter<BoolDeviceParameter>(DeviceParameterId.Enable);
		// Looks the parameter up again and removes the same two handlers added at subscription. A
		// null lookup skips the removal.
		if (deviceParameter != null)
		{
			deviceParameter.ValueUpdated -= OnEnableValueUpdated;
			deviceParameter.IsEnabledChanged -= OnEnableIsEnabledChanged;
		}
	}

	private void UpdateControlNetStatus()
	{
		PRIRORA.TempestDante.IODevice.Control.BoolDeviceParameter deviceParameter = GetDeviceParameter<BoolDeviceParameter>(DeviceParameterId.Enable);
		DeviceIOCollection deviceIOCollection = GetDeviceIOCollection(SubHostId.CON);
		// Both lookups must succeed; otherwise the status is left unchanged. The status is Online
		// when the parameter is disabled or its value is true. For example, enabled with false
		// gives Offline, disabled with false gives Online, and enabled with true gives Online.
		if (deviceParameter != null && deviceIOCollection != null)
		{
			((NetEntity)deviceIOCollection.SubHost).NetStatus = ((!deviceParameter.IsEnabled || deviceParameter.FormattedValue) ? NetworkStatus.Online : NetworkStatus.Offline);
		}
	}

	/// <summary>
	/// Value changes and enabled-state changes both feed the same status rule, because either one
	/// can flip the result.
	/// </summary>
	private void OnEnableValueUpdated(object sender, ParameterValueEventArgs<bool> e)
	{
		UpdateControlNetStatus();
	}

	private void OnEnableIsEnabledChanged(object sender, EventArgs e)
	{
		UpdateControlNetStatus();
	}

	/// <summary>
	/// Detaches handlers only on explicit disposal. The finally block guarantees base disposal even
	/// if detaching throws.
	/// </summary>
	protected override void Dispose(bool disposing)
	{
		try
		{
			if (disposing)
			{
				UnsubscribeEnableParameter();
			}
		}
		finally
		{
			base.Dispose(disposing);
		}
	}
}
