/*
 * Dip-switch display of a device's sample rate that warns when that rate differs from the
 * console's current setting. It starts from the device's rate and sends each device change on to
 * the displays. It re-runs the comparison whenever either the device or the console setting
 * changes.
 */
using PRIRORA.IODevice;
using SolraLor.GenericControl;
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen.SettingsViewer;
using PRIRORA.UtilsLib;
using System;

namespace BulkIO.GenericControl
{
	sealed class WindowInvoker : PackageEventArgsServerLayout
	{
		private readonly CommandFactoryServerLayout m_Device;

		public WindowInvoker(string name, AssignerRegularity regularity, int section, int index, CommandFactoryServerLayout device)
			: base(name, regularity, section, index, DisplayAs.DipSwitchArray, new EnumValueEventArgs<SampleRate>(device.SampleRate))
		{
			m_Device = device;
			device.SampleRateChanged += OnDeviceSampleRateChanged;
			SystemSettingsViewer.TheSettingsViewer.CurrentSampleRate.ValueChanged += OnConsoleSampleRateChanged;

			CheckSampleRateMatchesConsole();
		}

		private void CheckSampleRateMatchesConsole()
		{
			// For a DialogLoaderServerLayout device, the check runs only when CheckMenu is set and
			// the process is on, or pretends to be on, a console. Other devices are always
			// checked.
			var s = m_Device as DialogLoaderServerLayout;
			if (s != null)
			{
				if ((s.CheckMenu && (ProcessUtil.IsOnAConsole || ProcessUtil.PretendOnAConsole)) == false)
					return;
			}
			// Holds the device's own rate, and SR_none means there is nothing to compare.
			var consoleSampleRate = m_Device.SampleRate;
			if (consoleSampleRate == SampleRate.SR_none)
				return;

			var settingSampleRate = SystemSettingsViewer.TheSettingsViewer.CurrentSampleRate.GetValue();
			if (consoleSampleRate == settingSampleRate)
				return;

			string message = string.Format("\"{0}\" sample rate ({1}) does not match the console ({2})", m_Device, PRIRORA.DisplayUtils.DisplayNames.SampleRateDisplayNames.ToDisplayName(consoleSampleRate), PRIRORA.DisplayUtils.DisplayNames.SampleRateDisplayNames.ToDisplayName(settingSampleRate));
			// The warning is raised through the status bar rather than through this function's
			// displays.
			StatusBar.ToolboxScopeServerLayout.QuoteReference(new WarningMsgEventArgs(message, 15));
		}

		private void OnDeviceSampleRateChanged(object sender, EnumValueEventArgs<SampleRate> e)
		{
			// The displays are updated before the comparison, so the shown rate is current even if
			// a warning follows.
			SendToDisplays(e);
			CheckSampleRateMatchesConsole();
		}

		private void OnConsoleSampleRateChanged(object sender, EventArgs e)
		{
			CheckSampleRateMatchesConsole();
		}
	}
}
