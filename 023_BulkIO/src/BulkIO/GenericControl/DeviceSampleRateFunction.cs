/*
 * Exposes a device's sample rate as a display function and posts a status-bar warning whenever
 * that rate differs from the console's current rate. The constructor seeds the displayed value
 * from the device, subscribes to both the device's and the console's rate-change events, then runs
 * the check once, so a mismatch present at creation is reported immediately.
 */
using System;

using PRIRORA.IODevice;
using SolraLor.GenericControl;

using PRIRORA.AssignerLib.FunctionViewer;
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen.SettingsViewer;
using PRIRORA.UtilsLib;

namespace BulkIO.GenericControl
{
    sealed class DeviceSampleRateFunction : FunctionDictionaryRegistryTree
    {
        private readonly ClientQueueRegistryTree device;

        public DeviceSampleRateFunction(string name, AssignerRegularity regularity, int groupIndex, int index,
            ClientQueueRegistryTree device)
            : base(name, regularity, groupIndex, index, DisplayAs.SampleRateViewer,
                new EnumValueEventArgs<SampleRate>(device.SampleRate))
        {
            this.device = device;

            device.SampleRateChanged += OnDeviceSampleRateChanged;

            SystemSettingsViewer
                .TheSettingsViewer
                .CurrentSampleRate
                .ValueChanged += OnConsoleSampleRateChanged;

            CheckSampleRateMatchesConsole();
        }

        private void CheckSampleRateMatchesConsole()
        {
            // Because && binds tighter than ||, a DriveOptionsRegistryTree device is skipped when
            // its UncheckPackageAndTestStream flag is false, or when the process is neither on a
            // console nor pretending to be; other device types always go on to the check.
            if (device is DriveOptionsRegistryTree driveOptions
                && (!driveOptions.UncheckPackageAndTestStream
                    || !ProcessUtil.IsOnAConsole && !ProcessUtil.PretendOnAConsole))
                return;

            var deviceRate = device.SampleRate;

            if (deviceRate == SampleRate.NotSupported)
                return;

            var consoleRate = SystemSettingsViewer.TheSettingsViewer.CurrentSampleRate.GetValue();

            if (deviceRate == consoleRate) return;

            var message =
                $"{device.UserFriendlyName} sample rate ({PRIRORA.DisplayUtils.DisplayNames.SampleRateDisplayNames.ToDisplayName(deviceRate)}) does not match the console ({PRIRORA.DisplayUtils.DisplayNames.SampleRateDisplayNames.ToDisplayName(consoleRate)})";

            StatusBar
                .ServerDictionaryRegistryTree
                .DeployDeviceAndTestStream(new WarningMsgEventArgs(message, 15));
        }

        private void OnDeviceSampleRateChanged(object sender, EnumValueEventArgs<SampleRate> e)
        {
            // The new rate reaches the displays before the comparison, so the display updates even
            // when no warning follows.
            SendToDisplays(e);

            CheckSampleRateMatchesConsole();
        }

        private void OnConsoleSampleRateChanged(object sender, EventArgs e)
        {
            CheckSampleRateMatchesConsole();
        }
    }
}
