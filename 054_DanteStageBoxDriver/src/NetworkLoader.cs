/*
 * An abstract Dante stage box driver that exposes compensated gain parameters and gathers every
 * source input's switch parameters into one logical-OR parameter. Its device id is the converted
 * Dante driver id with ".Comp" appended. After the base class registers IO, it processes the
 * Sources inputs with DomainInfo.ProcessPlugin and then wires their switches to
 * GainMinusAutoPadEnable.
 */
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
using PRIRORA.TempestDante.IODevice.Driver;
using SolteRen;

namespace PRIRORA.DanteStageBox.Driver
{
    internal abstract class NetworkLoader : PartitionConverter<CompensatedDeviceParameterId>, IProvidesAnalogueGainConditioning
    {
        /// <summary>
        /// Suffix for driver ids: a converted id "X" becomes "X.Comp".
        /// </summary>
        internal const string firstId = ".Comp";

        protected NetworkLoader(DeviceDriverConstructionArgs activeManager, DanteChannelRanges wrapperSet) : base(activeManager, wrapperSet)
        {
        }

        internal static string DeleteEditorAndDisconnectNetwork(DeviceId activeManager)
        {
            return DanteDeviceDriver.ConvertDanteDeviceIdToDriverId(activeManager) + firstId;
        }

        protected override string BuildDeviceId(DeviceId danteDeviceId)
        {
            return DeleteEditorAndDisconnectNetwork(danteDeviceId);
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
            // The base class registers IO first; the Sources collection is read only after that.
            base.BuildAndRegisterIO(netHost);

            DeviceIOCollection deviceIos = GetDeviceIOCollection(SubHostId.Sources);

            // Cast throws InvalidCastException if any input is not an AssistantAttribute.
            DomainInfo.ProcessPlugin(deviceIos.Inputs.Cast<AssistantAttribute>(), this);

            ShowCommandAndDisconnectNetwork(deviceIos);
        }

        public void ShowCommandAndDisconnectNetwork(DeviceIOCollection activeManager)
        {
            // Each input must be a SolutionCollection. SelectMany flattens the switch lists of all
            // inputs, in input order, into one array.
            BoolDeviceParameter<bool>[] debugInputs = activeManager.Inputs.Cast<SolutionCollection>()
                                                          .SelectMany(n => n.UncheckViewAndDisconnectNetwork)
                                                          .ToArray<BoolDeviceParameter<bool>>();
            LogicalOrDeviceParameter gainMinusAutoPadEnable =
                GetDeviceParameter<LogicalOrDeviceParameter>(CompensatedDeviceParameterId.GainMinusAutoPadEnable);
            // Every flattened switch feeds this OR parameter. If there are no inputs, an empty
            // array is registered.
            gainMinusAutoPadEnable.RegisterSwitchParameters(debugInputs);
        }

        protected override AudioDeviceIOBuilder GetAudioDeviceIOBuilder()
        {
            return new MenuItemStack(Resources, DanteChannelRanges);
        }
    }
}
