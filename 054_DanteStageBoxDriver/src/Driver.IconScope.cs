/*
 * Abstract plugin layout for a device variant that adds operating-level, auto-pad and Sleepline
 * parameters to its base layout. When IO is built, the base registration runs first, then the
 * Device sub-host's inputs go to QueueEditor.SplitReference, and finally each input's latching
 * flag parameters are collected and registered with the Sleepline parameter.
 */
namespace PRIRORA.DanteStageBox.Driver
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using PRIRORA.DanteStageBox;
    using PRIRORA.DanteStageBox.Driver;
    using PRIRORA.DanteStageBox.Driver.Construction;
    using PRIRORA.IODevice;
    using PRIRORA.IODevice.Parameter;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.TempestDante;
    using PRIRORA.TempestDante.IODevice;
    using PRIRORA.TempestDante.IODevice.Control;
    using PRIRORA.TempestDante.IODevice.Construction;

    internal abstract class IconScope : PluginLayout<CompensatedDeviceParameterId>,
                                                IProvidesAnalogueGainConditioning
    {
        protected IconScope(DeviceDriverConstructionArgs parentName,
                                    DanteChannelRanges lastSyncObject)
            : base(parentName, lastSyncObject)
        {
        }

        public override String DeviceId
        {
            // Appends a fixed suffix to the base id, so a base id of "X" becomes "X.Comp".
            get { return base.DeviceId + ".Comp"; }
        }

        public IntDeviceParameter OperatingLevel
        {
            get { return GetDeviceParameter<IntDeviceParameter>(CompensatedDeviceParameterId.OperatingLevel); }
        }

        public SwitchDeviceParameter AutoPadEnable
        {
            get { return GetDeviceParameter<SwitchDeviceParameter>(CompensatedDeviceParameterId.AutoPadEnable); }
        }

        protected override void BuildAndRegisterIO(Host netHost)
        {
            // The base registration runs before the Device sub-host's IO collection is fetched and
            // processed below.
            base.BuildAndRegisterIO(netHost);

            var deviceIOCollection = GetDeviceIOCollection(SubHostId.Device);

            QueueEditor.SplitReference(deviceIOCollection.Inputs.Cast<TemplateSettings>(), this);

            CleanDeviceAndClearCommand(deviceIOCollection);
        }

        public void CleanDeviceAndClearCommand(DeviceIOCollection parentName)
        {
            var inputs = parentName.Inputs.Cast<DatabaseAttribute>();

            // Caches the method-group delegate in the static field on first call, so later calls
            // and all instances reuse one delegate.
            if (currentSyncObject == null)
            {
                currentSyncObject = LoadProcessAndClearCommand;
            }

            // Flattens every input's latching flags into one array; with no inputs the array is
            // empty.
            var flagDeviceParameters = inputs.SelectMany(currentSyncObject)
                                             .ToArray<BoolDeviceParameter<bool>>();

            var deviceParameter =
                GetDeviceParameter<LogicalOrDeviceParameter>(CompensatedDeviceParameterId.Sleepline);

            // Registers the collected flags as the switch sources of the Sleepline parameter.
            deviceParameter.RegisterSwitchParameters(flagDeviceParameters);
        }

        protected override AudioDeviceIOBuilder GetAudioDeviceIOBuilder()
        {
            return new PluginService(Resources, DanteChannelRanges);
        }

        private static IEnumerable<LatchingFlagDeviceParameter> LoadProcessAndClearCommand(DatabaseAttribute parentName)
        {
            return parentName.InsertDockingPaneAndClearCommand;
        }

        /// <summary>
        /// Static and null until the first call to CleanDeviceAndClearCommand assigns it.
        /// </summary>
        private static Func<DatabaseAttribute, IEnumerable<LatchingFlagDeviceParameter>> currentSyncObject;
    }
}
