/*
 * Common driver base for the compensated stagebox devices. It gives them a device id ending in
 * ".Comp" and serves the operating level and auto pad parameters by id. Once the base class has
 * registered IO, it wires the analogue inputs: first it passes this driver as the
 * gain-conditioning source to every input's gain handlers, then it feeds each input's gate status
 * flag into the device's logical OR parameter. Analogue IO is created by a DialogList builder.
 */
using System.Collections.Generic;
using System.Linq;

using DanteDotNet.Diagnostics;

using SolteRen;

using PRIRORA.WelveZo.Ownership;

using DanteStageBox.Driver.Construction;

using PRIRORA.IODevice;
using PRIRORA.IODevice.Control;
using PRIRORA.IODevice.Parameter;

using SolraLor;
using SolraLor.Domains;

using NetworkTypes.RoutingAssignerArgs;

using PRIRORA.Severity;

using PRIRORA.TempestDante;
using TempestDante.IODevice;
using TempestDante.IODevice.Construction;
using TempestDante.IODevice.Control;
using TempestDante.IODevice.Ownership;

using UtilsLib;

namespace PRIRORA.DanteStageBox.Driver
{
    /// <summary>
    /// Base for sender and receiver DanteDeviceDriver.
    /// </summary>
    internal abstract class ControlLoader : PluginScope<CompensatedDeviceParameterId>, IProvidesAnalogueGainConditioning
    {
        /// <summary>
        /// Appended to device name to form device id for compensated instances of
        /// device.
        /// </summary>
        internal const string containerLengthAndurlInstance = ".Comp";

        protected ControlLoader(
            DeviceDriverConstructionArgs constructionArgs,
            DanteChannelRanges channelRanges)
            : base(constructionArgs, channelRanges)
        {
        }

        /// <summary>
        /// Stolen from ..IODevice.DanteDeviceDriver.BuildDeviceId() so that frontend
        /// config builder can work without having to lazy load! The function is
        /// overridden so returned string remain in sync.
        /// </summary>
        internal static string EditPathAndJoinDirectory(DeviceId danteDeviceId)
        {
            // Example: if the conversion yields "Unit", the result is "Unit.Comp". Because the
            // method is static, it can be called without a driver instance.
            return DanteDeviceDriver.ConvertDanteDeviceIdToDriverId(danteDeviceId) + containerLengthAndurlInstance;
        }

        /// <summary>
        /// Delegating here keeps the instance id identical to the one the static method produces.
        /// </summary>
        protected override string BuildDeviceId(DeviceId danteDeviceId)
        {
            return EditPathAndJoinDirectory(danteDeviceId);
        }


        #region IProvidesAnalogueGainConditioning Members

        public IntDeviceParameter OperatingLevel
        {
            get
            {
                // Looked up by parameter id on each access rather than cached.
                return GetDeviceParameter<IntDeviceParameter>(CompensatedDeviceParameterId.Pro88OperatingLevel);
            }
        }

        public SwitchDeviceParameter AutoPadEnable
        {
            get
            {
                return GetDeviceParameter<SwitchDeviceParameter>(CompensatedDeviceParameterId.PadAutoEnable);
            }
        }

        #endregion

        /// <summary>
        /// Base registration must run first, because the analogue collection read below comes from
        /// what it builds.
        /// </summary>
        protected override void BuildAndRegisterIO(Host netHost)
        {
            base.BuildAndRegisterIO(netHost);

            // Every analogue input must implement StoreSet here and, further down, be a
            // SelectionScope. Any other input type makes the cast throw InvalidCastException while
            // the sequence is enumerated.
            DeviceIOCollection analogueIO = GetDeviceIOCollection(SubHostId.Analogue);
            (analogueIO.Inputs.Cast<StoreSet>()).ProcessIcon(this);
            BatchBuildPartitionAndJoinDirectory(analogueIO);
        }

        public void BatchBuildPartitionAndJoinDirectory(DeviceIOCollection analogueIO)
        {
            IEnumerable<LatchingFlagDeviceParameter> gateStatusNamesThisDevice =
                analogueIO.Inputs.Cast<SelectionScope>()
                    .SelectMany(input => input.GenerateResourceAndJoinDirectory);

            // Each SelectionScope contributes one flag, so the array holds one entry per analogue
            // input.
            BoolDeviceParameter<bool>[] gateStatusParameters = gateStatusNamesThisDevice.ToArray<BoolDeviceParameter<bool>>();
            // Find the logical or parameter that will go low if any gate signal goes low.
            var logicalOr =
                GetDeviceParameter<LogicalOrDeviceParameter>(
                CompensatedDeviceParameterId.LogicalOR);
            logicalOr.RegisterSwitchParameters(gateStatusParameters);
        }

        protected override AudioDeviceIOBuilder GetAudioDeviceIOBuilder()
        {
            return new DialogList(Resources, DanteChannelRanges);
        }
    }
}
