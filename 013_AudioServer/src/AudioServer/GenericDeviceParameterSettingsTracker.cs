using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using PRIRORA.AudioServer.OscControl;
using PRIRORA.Severity;
using PRIRORA.OscControl;
using PRIRORA.OscControl.Assigner;

namespace AudioServer
{
	internal static class GenericDeviceParameterSettingsTracker
	{
		private static readonly SeverityTraceSource
			traceSource = new SeverityTraceSource("GenericDeviceParameterSettingsTracker");

		/// <summary>
		/// Keyed by device index, then by parameter id. It starts with a capacity of one, sized for
		/// a single device.
		/// </summary>
		private static readonly Dictionary<int, Dictionary<DeviceParameterId, GenericParameterSettings>>
			settingsByDeviceIndex = new Dictionary<int, Dictionary<DeviceParameterId, GenericParameterSettings>>(1);

		public static event EventHandler<OscDeviceIndexEventArgs>
			DeviceSettingsChanged;

		static GenericDeviceParameterSettingsTracker()
		{
			// ReSharper disable once HeapView.ObjectAllocation.Evident
			CustomOscDeviceSettings.ParameterSettingsChanged += OnParameterSettingsChanged;
		}

		private static void OnParameterSettingsChanged(object sender, OscGenericParameterSettingsEventArgs e)
		{
			// For a known device the incoming settings are merged into the existing ones,
			// overwriting matching parameter ids. Ids that are not in the event keep their old
			// settings.
			if (settingsByDeviceIndex.TryGetValue(e.DeviceIndex, out Dictionary<DeviceParameterId,
				GenericParameterSettings> settingsByParameterId))
				foreach (KeyValuePair<DeviceParameterId, GenericParameterSettings>
					entry in e.ParameterSettingsByParameterId)
					settingsByParameterId[entry.Key] = entry.Value;
			else
				// ReSharper disable once HeapView.ObjectAllocation.Evident
				settingsByDeviceIndex[e.DeviceIndex] =
					new Dictionary<DeviceParameterId, GenericParameterSettings>(
						e.ParameterSettingsByParameterId);

			// The event is raised with a null sender, and it is raised for both merged and newly
			// added devices.
			DeviceSettingsChanged?.Invoke(null, new OscDeviceIndexEventArgs(e.DeviceIndex));
		}

		/// <summary>
		///     Returns the colour for a given device and parameterId combination. May return null.
		/// </summary>
		/// <param name="deviceIndex">The device number.</param>
		/// <param name="parameterId">The parameterId.</param>
		/// <returns>The colour for the given device and parameterId combination. May return null.</returns>
		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods",
			MessageId = "1")]
		public static GenericParameterSettings GetParameterSettings(int deviceIndex, DeviceParameterId parameterId)
		{
			if (settingsByDeviceIndex.TryGetValue(deviceIndex, out Dictionary<DeviceParameterId,
				GenericParameterSettings> settingsByParameterId)
				&& settingsByParameterId.TryGetValue(parameterId, out GenericParameterSettings settings))
				return settings;

			// It's not an error if the given combination doesn't have a colour

			traceSource.TraceEvent(
				TraceEventType.Information,
				0,
				$@"Could not find a colour for device {deviceIndex}, parameterId {parameterId}."
			);

			// A missing device or parameter id returns null, and the lookup is only traced.
			return null;
		}
	}
}
