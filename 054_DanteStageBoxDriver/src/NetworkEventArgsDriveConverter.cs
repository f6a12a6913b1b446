/*
 * Abstract microphone stage box driver that joins its analogue inputs to the device-level gain
 * controls. BuildIOParameters captures the input collection. Once the IO is built and registered,
 * HandleBuiltAndRegisteredIO hands this driver's auto pad and operating level to every input's
 * gain handlers. It also registers each input's overload and peak flags with the device-taken
 * parameter. The device id is the converted Dante id plus the Gain suffix, and the driver's own
 * extra parameters are attached after the base ones.
 */
using System.Collections.Generic;
using System.Linq;

using SolteRen;

using JetBrains.Annotations;

using PRIRORA.DanteStageBox.Driver;
using PRIRORA.DanteStageBox.Driver.Construction;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Parameter;
using PRIRORA.SolraLor.Domains;
using PRIRORA.TempestDante;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership.Control;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteStageBox.Driver
{
    /// <summary>
    ///     Provided a PRIRORACon Microphone Device.
    /// </summary>
    [UsedImplicitly(ImplicitUseTargetFlags.WithMembers)]
    abstract class NetworkEventArgsDriveConverter : DirectoryLoaderDriveConverter,
                                             IProvidesAnalogueGainConditioning
    {
        /// <summary>
        /// Suffix for the driver id: if the converted Dante id is "abc", GetRemoteDeviceIdForDevice
        /// returns "abc.Comp".
        /// </summary>
        internal const string Gain = ".Comp";
        DeviceIOCollection InputCollection;
        List<DeviceParameter> deviceParameters;
        IBuildsRenraTroDeviceParameters deviceParametersBuilder;

        /// <summary>
        ///     Handles control of ownership within a Stage Box
        /// </summary>
        LogicalOrDeviceParameter deviceTakenParameter;

        LocalOwnershipStateDeviceParameter localOwnershipParameter;

        IntDeviceParameter operatingLevelParameter;

        SwitchDeviceParameter autoPadEnableParameter;

        protected NetworkEventArgsDriveConverter([NotNull] DeviceDriverConstructionArgs deviceDriverConstructionArgs,
            [NotNull] DanteChannelRanges danteChannelRanges)
            : base(deviceDriverConstructionArgs, danteChannelRanges)
        {
            PriroraAssert.Assert(deviceDriverConstructionArgs != null);
            PriroraAssert.Assert(danteChannelRanges != null);
        }

        [Pure] internal static string GetRemoteDeviceIdForDevice(DeviceId danteDeviceId)
        {
            PriroraAssert.Assert(danteDeviceId != (ByteArrayId) null);

            return DanteDeviceDriver.ConvertDanteDeviceIdToDriverId(danteDeviceId) + Gain;
        }

        protected override LocalOwnershipStateDeviceParameter LocalOwnershipParameter => localOwnershipParameter;

        protected override string BuildDeviceId(DeviceId danteDeviceId)
        {
            return GetRemoteDeviceIdForDevice(danteDeviceId);
        }

        public IntDeviceParameter OperatingLevel => operatingLevelParameter;

        public SwitchDeviceParameter AutoPadEnable => autoPadEnableParameter;

        public void OrderIconAndAddCommand(
            [NotNull] DeviceIOCollection analogueInputs)
        {
            PriroraAssert.Assert(analogueInputs != null);

            // Cast throws if any input is not an XmlFileLayoutDriveConverter; each input
            // contributes its overload and peak flags, so eight inputs give sixteen switches.
            BoolDeviceParameter<bool>[] resetSwitches =
                analogueInputs.Inputs.Cast<XmlFileLayoutDriveConverter>()
                    .SelectMany(rmic => rmic.EnableProjectAndAddCommand)
                    .ToArray();

            deviceTakenParameter.RegisterSwitchParameters(resetSwitches);
        }

        public override IBuildsRenraTroDeviceParameters
            GetRenraTroDeviceParametersBuilder()
        {
            return deviceParametersBuilder;
        }

        protected override void HandleBuiltAndRegisteredIO()
        {
            // Passing this driver as the provider gives every input the same auto pad and
            // operating level parameters.
            ViewHelperDriveConverter.OrderResource(InputCollection.Inputs.Cast<PluginOptionsDriveConverter>(), this);
            OrderIconAndAddCommand(InputCollection);

            // Base handling runs only after the inputs are wired.
            base.HandleBuiltAndRegisteredIO();
        }

        protected override void BuildIOParameters()
        {
            // Stored before the base call because HandleBuiltAndRegisteredIO reads it, so that
            // method relies on this one having run first.
            InputCollection = base.GetDeviceIOCollection(SubHostId.Input);

            base.BuildIOParameters();
        }

        protected override void AttachDeviceParameters([NotNull] Host netHost)
        {
            base.AttachDeviceParameters(netHost);

            // Null entries are skipped, and the base parameters are already attached before these.
            foreach (DeviceParameter parameter in deviceParameters.WhereNotNull())
            {
                base.AttachParameter(parameter);
            }
        }

        protected override AudioDeviceIOBuilder GetAudioDeviceIOBuilder()
        {
            // The IO builder works from the same channel ranges this driver holds.
            return new ServerAttributeDriveConverter(DanteChannelRanges);
        }
    }
}
