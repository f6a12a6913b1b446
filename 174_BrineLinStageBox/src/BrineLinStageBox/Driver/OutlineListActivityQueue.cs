/*
 * Defines the MP8R device classification and a driver that gives each audio input channel editable
 * name, mic gain, pad and phantom power parameters. BuildIOParameters creates these parameters
 * first and then applies the licence-based read-only state, which has to follow because it walks
 * the parameters already attached to each channel. Each gain, pad and phantom power parameter gets
 * its own BrineLinConMonValueManager that sends that setting's command for the channel index.
 * ProcessUnitChangeMessage feeds the device's reported channel states back into the parameters and
 * their managers. A licence change event re-applies the read-only state, and a nested factory is
 * the only way to create the driver.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using SolteRen;
using PRIRORA.DanteBrineLinVendor.Device;
using PRIRORA.DanteBrineLinVendor.Implementation;
using PRIRORA.DanteBrineLinVendor.Implementation.Constants;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Parameter;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.NetworkTypes.LicenceManagerArgs.LicenceFeatures;
using PRIRORA.BrineLinStageBox.Driver;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.UtilsLib;
using DeviceIO = PRIRORA.IODevice.DeviceIO;

namespace BrineLinStageBox.Driver
{
    /// <summary>
    /// Identifies the device by one manufacturer id and one model id, and gives it the default name
    /// "MP8R".
    /// </summary>
    class Mp8rDeviceClassification : DanteDeviceClassification
    {
        private static readonly string ManufacturerIdValue = "Focusrit";

        private static readonly Id64 ModelIdValue =
            new Id64(new Byte[8] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x12 });

        public override String ManufacturerId => ManufacturerIdValue;

        public override IEnumerable<Id64> ModelIds
        {
            // The sequence always holds exactly this one model id.
            get { yield return ModelIdValue; }
        }

        public override String DefaultName => "MP8R";

        public Mp8rDeviceClassification() : base("MP8R") { }
    }



    /// <summary>
    /// The classification name here matches the one passed to Mp8rDeviceClassification's base
    /// constructor.
    /// </summary>
    [DeviceClassification("MP8R", false)]
    [DeviceSpecification(8, 0, 0, 0, 0, 0, ImplementsBrineLinConMonProtocol = true)]
    internal sealed class Mp8rDeviceDriver : BaseDeviceDriver, IHostsDeviceParameters
    {
        #region Constructors

        /// <summary>
        /// Creates a new device driver.
        /// </summary>
        /// <param name="host"> The host device </param>
        /// <param name="indexOnHost"> Index on host device </param>
        private Mp8rDeviceDriver(IHostsDevices host, UInt16 indexOnHost) : base(host, indexOnHost)
        {
            // The driver subscribes in its constructor, so any licence change after that re-runs
            // UpdateLicensedReadOnlyState for this driver.
            LicensedFeaturesProviderRegistry.Instance.LicensedFeaturesChanged += OnLicensedFeaturesChanged;
        }

        #endregion

        #region Fields

        /// <summary>
        /// Information-level messages go to InfoLogger, and Logger is set to the Error level; Trace
        /// and InfoTrace expose them to the base driver.
        /// </summary>
        private static readonly SeverityTraceSource InfoLogger = new SeverityTraceSource("MP8R_DeviceDriver(info)", SourceLevels.Information);

        private static readonly SeverityTraceSource Logger = new SeverityTraceSource("MP8R_DeviceDriver", SourceLevels.Error);

        #endregion

        #region Properties

        public override SeverityTraceSource Trace => Logger;

        public override SeverityTraceSource InfoTrace => InfoLogger;

        bool IHostsDeviceParameters.CanBeWrittenTo => true;

        Families IHostsDeviceParameters.Family => Families.Device;

        String IHostsDeviceParameters.ParameterNamePrefix => "MP8R.";

        String IHostsDeviceParameters.ParameterNameSuffix => String.Empty;

        #endregion

        #region Methods

        protected override void BuildIOParameters()
        {
            // Only inputs of this sub-host get parameters; if the collection is null, no input
            // parameters are built.
            var deviceIOCollection = GetDeviceIOCollection(SubHostId.Sixty);
            if (deviceIOCollection != null)
            {
                deviceIOCollection.Inputs.ForEach(BuildInputParameters);
            }

            // Must run after the inputs have their parameters, because ApplyReadOnly only touches
            // parameters already attached to each channel.
            UpdateLicensedReadOnlyState();

            base.BuildIOParameters();
        }

        // set channel permissions based on licenced features
        private void UpdateLicensedReadOnlyState()
        {
            // True when the MP8R feature is licensed; without it, every parameter on every input,
            // names included, becomes read-only.
            var flag = LicensedFeaturesProviderRegistry.Instance.IsFeatureLicensed(LicensedFeature.BrineLin_HA_MP8R);

            var io = GetDeviceIOCollection(SubHostId.Sixty);
            if (io == null) return;

            void ApplyReadOnly(DeviceIO channel, Int32 index)
            {
                foreach (var parameter in channel.DeviceParameters)
                {
                    // The same reason key is passed on each call, whether it is locking or
                    // unlocking.
                    parameter.UpdateReadOnly("BrineLinMP8RLicence", !flag, true);
                }
            }

            io.Inputs.ForEach(ApplyReadOnly);
        }

        // If our licence state changes then update parameters
        private void OnLicensedFeaturesChanged(Object sender, EventArgs e)
        {
            UpdateLicensedReadOnlyState();
        }

        public override void ProcessUnitChangeMessage(UnitChangeMessage message)
        {
            // Parameters are matched by their full built name, so these checks depend on
            // BuildDeviceParameterName producing the same names used when the parameters were
            // built.
            Boolean IsMicGain(DeviceParameter parameter) => parameter.Name.Equals(this.BuildDeviceParameterName("MicGain"));

            Boolean IsPad(DeviceParameter parameter) => parameter.Name.Equals(this.BuildDeviceParameterName("Pad"));

            Boolean IsPhantomPower(DeviceParameter parameter) => parameter.Name.Equals(this.BuildDeviceParameterName("PhantomPower"));

            void UpdateChannel(DeviceIO channel, Int32 index)
            {
                var p1 = channel.DeviceParameters.FirstOrDefault(IsMicGain);
                // ChannelBlocks is read by input index, so the message needs an entry for every
                // input.
                var g = message.ChannelBlocks[index].Gain;
                // Null when the channel has no such parameter; only a true result, meaning the
                // parameter took the value, is passed on to the manager.
                var flag1 = p1?.ProcessNativeValue(g);
                if (flag1 == true)
                {
                    (((ISupportsConMonValueManager)p1).ConMonValueManager as BrineLinConMonValueManager)?.UpdateReceivedValue(g);
                }
                Trace.TraceInformation($@"{index} Gain: {g} (set? = {flag1})");

                var p2 = channel.DeviceParameters.FirstOrDefault(IsPad);
                // Pad and phantom arrive as numbers; any value above zero counts as on, and the
                // value is passed on as a Boolean.
                var mp = message.ChannelBlocks[index].MicPad > 0;
                var flag2 = p2?.ProcessNativeValue(mp);
                if (flag2 == true)
                {
                    (((ISupportsConMonValueManager)p2).ConMonValueManager as BrineLinConMonValueManager)?.UpdateReceivedValue(mp);
                }
                // The log shows the raw MicPad number, not the Boolean derived from it.
                Trace.TraceInformation($@"{index} Pad: {message.ChannelBlocks[index].MicPad} (set? = {flag2})");

                var p3 = channel.DeviceParameters.FirstOrDefault(IsPhantomPower);
                var p = message.ChannelBlocks[index].Phantom > 0;
                var flag3 = p3?.ProcessNativeValue(p);
                if (flag3 == true)
                {
                    (((ISupportsConMonValueManager)p3).ConMonValueManager as BrineLinConMonValueManager)?.UpdateReceivedValue(p);
                }
                Trace.TraceInformation($@"{index} Phantom: {message.ChannelBlocks[index].Phantom} (set? = {flag3})");
            }

            // Does nothing when the sub-host has no IO collection.
            GetDeviceIOCollection(SubHostId.Sixty)?.Inputs.ForEach(UpdateChannel);
        }

        private void BuildInputParameters(DeviceIO channel, Int32 index)
        {
            // Channels of any other type get no parameters.
            if (channel is GenericDanteDeviceAudioInputChannel ic)
            {
                var ppDefaultName = new StringDeviceParameter(this.BuildDeviceParameterContext("DefaultName"));
                var ppName = new StringDeviceParameter(this.BuildDeviceParameterContext("Name"));
                // The channel name is read-only under this driver as its owner, while the default
                // name stays writable.
                ppName.UpdateReadOnly(this, true, true);

                ic.DefaultNameParameter = ppDefaultName;
                ic.NameParameter = ppName;

                // Gain runs from 10 to 65 dB, and its default of 10 is the lower limit.
                var ppMicGain = new GainDeviceParameter(this.BuildDeviceParameterContext("MicGain"),
                    new DecibelRange { LowerLimitDecibels = 10, UpperLimitDecibels = 65 },
                    defaultValue: 10F);
                ((ISupportsConMonValueManager)ppMicGain).ConMonValueManager =
                    new BrineLinConMonValueManager(Command.SetMicGain, ConMonDeviceHost.ConMonDevice as BrineLinConMonDevice, (Byte)index);

                var ppPad = new SwitchDeviceParameter(this.BuildDeviceParameterContext("Pad"), false);
                ((ISupportsConMonValueManager)ppPad).ConMonValueManager =
                    new BrineLinConMonValueManager(Command.SetMicPad, ConMonDeviceHost.ConMonDevice as BrineLinConMonDevice, (Byte)index);

                var ppPhantomPower = new SwitchDeviceParameter(this.BuildDeviceParameterContext("PhantomPower"), false);
                ((ISupportsConMonValueManager)ppPhantomPower).ConMonValueManager =
                    new BrineLinConMonValueManager(Command.SetMicPhantomPower, ConMonDeviceHost.ConMonDevice as BrineLinConMonDevice, (Byte)index);

                var boundAddIO = new DeviceParameter[]
                {
                    ppDefaultName,
                    ppName,
                    ppMicGain,
                    ppPad,
                    ppPhantomPower
                };

                // The propagation policy is set on the whole group before the parameters are
                // attached to the channel.
                boundAddIO.ConfigureStatePropagationPolicy();

                ic.AttachParameters(boundAddIO);
            }
        }

        #region Factory

        /// <summary>
        /// Creates drivers for the MP8R classification it is given; because the driver's
        /// constructor is private, this nested factory is the only way to create one.
        /// </summary>
        internal sealed class Mp8rDeviceDriverFactory : DeviceDriverFactory
        {
            private readonly DanteDeviceClassification classification;

            internal Mp8rDeviceDriverFactory(Mp8rDeviceClassification classification)
            {
                this.classification = classification;
            }

            public override DanteDeviceClassification DeviceClassification => classification;

            public override Type DeviceType => typeof(Mp8rDeviceDriver);

            protected override DeviceDriverBase CreateDevice(IHostsDevices host, UInt16 indexOnHost)
            {
                return new Mp8rDeviceDriver(host, indexOnHost);
            }
        }
        #endregion
        #endregion
    }
}
