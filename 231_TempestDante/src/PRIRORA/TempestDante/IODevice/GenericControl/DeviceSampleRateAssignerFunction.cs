/*
 * Shows a Dante device's audio sample rate as an enum and lets a user change it. The DeviceDriver
 * setter swaps the IsOnlineChanged and AudioSampleRateChanged subscriptions to the new driver,
 * then recomputes validity and redisplays the rate. Input is applied in one of two ways. While the
 * device is online, it goes to the routing device's sample rate handler. While offline, it is
 * forced on the driver instead. The choices offered for input come from CollatePrepareData, which
 * fills the valid enum entries from the rates the device reports. A nested Factory builds
 * instances under the function name "DeviceSampleRate".
 */
using System;
using System.Diagnostics;
using System.Linq;
using SolteRen.ConMon;
using PRIRORA.AssignerLib;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.IODevice;
using PRIRORA.IODevice.GenericControl;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.StatusBarLib;
using PRIRORA.UtilsLib;

namespace PRIRORA.TempestDante.IODevice.GenericControl
{
	public class DeviceSampleRateAssignerFunction : AssignerFunction, IDeviceControlComponent
	{
		private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("DeviceSampleRateAssignerFunction", SourceLevels.Information);

		/// <summary>
		/// Shown until a driver supplies a real sample rate.
		/// </summary>
		private static readonly EnumValueEventArgs<SampleRate> defaultValue = EnumValueEventArgs<SampleRate>.GetEnumValueEventArgs(SampleRate.Rate44100);

		private DanteDeviceDriver deviceDriver;

		public DeviceDriverBase DeviceDriver
		{
			get
			{
				return deviceDriver;
			}
			set
			{
				if(value == deviceDriver)
					return;
				var oldDeviceDriver = deviceDriver;
				// A driver that is not a DanteDeviceDriver is stored as null, so this component
				// then behaves as if it had no device.
				deviceDriver = value as DanteDeviceDriver;
				HandleDeviceChanged(oldDeviceDriver);
			}
		}

		protected DanteDeviceDriver DanteDeviceDriver => deviceDriver;

		/// <summary>
		/// Output needs a driver with a readable rate, while input needs the driver to be online as
		/// well.
		/// </summary>
		protected bool CanGenerateOutput => DeviceDriver != null && GetSampleRate().HasValue;

		protected bool CanAcceptInput => DeviceDriver != null && DeviceDriver.IsOnline;

		public DeviceSampleRateAssignerFunction(FunctionId functionId) : base(functionId, DisplayAs.DisplayAsEnum, defaultValue, InputValidity.InputValid, OutputValidity.OutputValid, DisplayUnits.DisplayUnitsUnknown, LedColourType.Red)
		{
			PriroraAssert.Assert(functionId != null);
		}

		/// <summary>
		/// The old driver is unhooked before the new one is hooked, so each driver sends events
		/// only while it is assigned.
		/// </summary>
		protected void HandleDeviceChanged(DanteDeviceDriver oldDeviceDriver)
		{
			if(oldDeviceDriver != null)
			{
				oldDeviceDriver.IsOnlineChanged -= OnIsOnlineChanged;
				oldDeviceDriver.AudioSampleRateChanged -= OnAudioSampleRateChanged;
			}
			var deviceDriver = DanteDeviceDriver;
			if(deviceDriver != null)
			{
				deviceDriver.AudioSampleRateChanged += OnAudioSampleRateChanged;
				deviceDriver.IsOnlineChanged += OnIsOnlineChanged;
			}
			UpdateValidity();
			RefreshDisplays();
		}

		protected override void Input(ValueEventArgs e)
		{
			// Values of any other type are ignored.
			if(!(e is EnumValueEventArgs<SampleRate> enumValueEventArgs))
				return;
			if(DanteDeviceDriver.IsOnline)
			{
				var sampleRateHandler = DanteDeviceDriver?.DanteRoutingDeviceHost?.RoutingDevice?.SampleRateHandler;
				if(sampleRateHandler != null)
				{
					traceSource.TraceEvent(TraceEventType.Information, 0, "Changing device driver's sample rate from {0} to {1}", DanteDeviceDriver.AudioSampleRate, enumValueEventArgs.EnumValue);
					// The rate is sent as its numeric value. The reboot warning is raised only
					// when the request returns Ok and the handler's latest status reports Reboot
					// mode.
					if(sampleRateHandler.RequestSetSampleRate((uint)SampleRateHelper.Rate(enumValueEventArgs.EnumValue)) == SampleRateChangeRequestResult.Ok && sampleRateHandler.LatestStatus.Mode == DeviceSampleRateMode.Reboot)
						global::PRIRORA.StatusBarLib.StatusBar.SendMessage(new WarningMsgEventArgs("This device must be rebooted from Dante Controller for the changes to take effect."));
				}
			}
			else
				DanteDeviceDriver.ForceOfflineSampleRate(enumValueEventArgs.EnumValue);
		}

		private void UpdateValidity()
		{
			if(CanGenerateOutput)
				SetOutputValidity(OutputValidity.OutputValid, false);
			else
				SetOutputValidity(OutputValidity.OutputInvalid, false);
			if(CanAcceptInput)
				SetInputValidity(InputValidity.InputValid, false);
			else
				SetInputValidity(InputValidity.InputInvalid, false);
			// Both validities are set before PrepareAgain is called.
			PrepareAgain();
		}

		protected void RefreshDisplays()
		{
			var sampleRate = GetSampleRate();
			if(sampleRate.HasValue)
				SendToDisplays(EnumValueEventArgs<SampleRate>.GetEnumValueEventArgs(sampleRate.Value));
		}

		protected override void CollatePrepareData()
		{
			// Prepare data is created on first use and then reused, with only its valid entries
			// replaced on each call.
			if(base.PrepareData == null)
				base.PrepareData = new EnumPrepareEventArgs<SampleRate>();
			var enumPrepareEventArgs = base.PrepareData as EnumPrepareEventArgs<SampleRate>;
			PriroraAssert.Assert(enumPrepareEventArgs != null);
			// The list is filled before the base call, so the base implementation sees the current
			// supported rates.
			enumPrepareEventArgs.ValidEnumEntries = ExtractSupportedSampleRatesFromDeviceDriver();
			base.CollatePrepareData();
		}

		private SampleRate? GetSampleRate()
		{
			if(DanteDeviceDriver == null)
				return null;
			return DanteDeviceDriver.AudioSampleRate;
		}

		public SampleRate[] ExtractSupportedSampleRatesFromDeviceDriver()
		{
			// With no driver, null is returned rather than an empty array.
			if(DanteDeviceDriver == null)
				return null;
			var sampleRateHandler = DanteDeviceDriver.DanteRoutingDeviceHost?.RoutingDevice?.SampleRateHandler;
			if(sampleRateHandler?.LatestStatus == null)
				return new[] {DanteDeviceDriver.AudioSampleRate};
			// Reported rates for which ConvertToSampleRate gives null are left out, so the array
			// can be shorter than AvailableRates.
			return sampleRateHandler.LatestStatus.AvailableRates.Select(rate => SampleRateHelper.ConvertToSampleRate(rate)).Where(sampleRate => sampleRate.HasValue).Select(sampleRate => sampleRate.Value).ToArray();
		}

		private void OnIsOnlineChanged(object sender, EventArgs e)
		{
			// A change in online state affects only validity, because the displayed rate does not
			// change.
			UpdateValidity();
		}

		private void OnAudioSampleRateChanged(object sender, EventArgs e)
		{
			UpdateValidity();
			RefreshDisplays();
		}

		public class Factory : IBuildsDeviceControlComponent
		{
			public Factory() { }

			IDeviceControlComponent IBuildsDeviceControlComponent.Build(AssignerRegularity regularity, int index)
			{
				return new DeviceSampleRateAssignerFunction(new FunctionId("DeviceSampleRate", regularity, index));
			}
		}
	}
}
