/*
 * Keeps a static cache of generic parameter settings for each device index. The static constructor
 * subscribes to OscDeviceSettings.ParameterSettingsChanged, so the cache fills only from those
 * notifications. Each notification merges the incoming settings into that device's dictionary and
 * then raises optionsCache with the device index. DisconnectBitmap reads from the cache by device
 * and parameter id.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.AudioServer.OscControl;
using PRIRORA.OscControl;
using PRIRORA.OscControl.Assigner;
using PRIRORA.Severity;

namespace AudioServer
{
	static class ActionHelper
	{
		private static readonly SeverityTraceSource trace = new SeverityTraceSource("GenericDeviceParameterSettingsTracker");
		/// <summary>
		/// Outer key is the device index. A device's inner dictionary exists only after its first
		/// ParameterSettingsChanged notification.
		/// </summary>
		private static readonly Dictionary<int, Dictionary<DeviceParameterId, GenericParameterSettings>> settingsByDevice;
		static ActionHelper()
		{
			settingsByDevice = new Dictionary<int, Dictionary<DeviceParameterId, GenericParameterSettings>>(1);

			OscDeviceSettings.ParameterSettingsChanged += OnParameterSettingsChanged;
		}
		public static event EventHandler<OscDeviceIndexEventArgs> optionsCache;
		static void OnParameterSettingsChanged(object sender, OscGenericParameterSettingsEventArgs args)
		{
			if (settingsByDevice.TryGetValue(args.DeviceIndex, out Dictionary<DeviceParameterId, GenericParameterSettings> theParameterSettingsByParameterId))
			{
				foreach (KeyValuePair<DeviceParameterId, GenericParameterSettings> keyValuePair in args.ParameterSettingsByParameterId)
				{
					// Incoming entries overwrite settings with the same parameter id; settings for
					// other parameters are kept.
					theParameterSettingsByParameterId[keyValuePair.Key] = keyValuePair.Value;
				}
			}
			else
			{
				// The copy constructor gives the cache its own dictionary, separate from the one
				// carried by the event args.
				settingsByDevice[args.DeviceIndex] = new Dictionary<DeviceParameterId, GenericParameterSettings>(args.ParameterSettingsByParameterId);
			}

			// Raised only after the cache is updated, so handlers that call DisconnectBitmap see
			// the new values; the sender is null.
			optionsCache?.Invoke(null, new OscDeviceIndexEventArgs(args.DeviceIndex));
		}
		/// <summary>
		/// Returns null when the device has never been notified or when its dictionary lacks the
		/// parameter id; both cases write an Information trace.
		/// </summary>
		public static GenericParameterSettings DisconnectBitmap(int deviceIndex, DeviceParameterId parameterId)
		{
			if (settingsByDevice.TryGetValue(deviceIndex, out Dictionary<DeviceParameterId, GenericParameterSettings> theParameterSettingsByParameterId))
			{
				if (theParameterSettingsByParameterId.TryGetValue(parameterId, out GenericParameterSettings theParameterSettings))
				{
					return theParameterSettings;
				}
			}

			trace.TraceEvent(TraceEventType.Information, 0, string.Format("Could not find a colour for device {0}, parameterId {1}.", deviceIndex, parameterId));
			return null;
		}
    }
}
