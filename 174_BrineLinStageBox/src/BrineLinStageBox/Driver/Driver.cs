/*
 * Registers a device classification and driver for a monitoring unit, and links each input's gain,
 * pad and phantom-power parameters to per-channel control commands. The factory creates the
 * driver. Building IO parameters attaches five parameters to each input that is a generic audio
 * input channel, then applies a licence-based read-only flag, which is applied again whenever
 * licensed features change. Outgoing edits pass through BrineLinConMonValueManager, which sends a
 * command only when the requested value differs from the newest sent or received value. Incoming
 * unit-change messages push device values back into the parameters and record them as received
 * state in the same managers.
 */
namespace BrineLinStageBox.Driver
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using System.Threading.Tasks;
    using SolteRen;
    using PRIRORA.DanteBrineLinVendor.Device;
    using PRIRORA.DanteBrineLinVendor.Implementation;
    using PRIRORA.DanteBrineLinVendor.Implementation.Constants;
    using PRIRORA.IODevice;
    using PRIRORA.IODevice.Parameter;
    using PRIRORA.SolraLor;
    using PRIRORA.SolraLor.Parameters;
    using PRIRORA.NetworkTypes;
    using PRIRORA.NetworkTypes.IODevice;
    using PRIRORA.NetworkTypes.LicenceManagerArgs;
    using PRIRORA.NetworkTypes.LicenceManagerArgs.LicenceFeatures;
    using PRIRORA.BrineLinStageBox.Driver;
    using PRIRORA.Severity;
    using PRIRORA.TempestDante.IODevice;
    using PRIRORA.TempestDante.IODevice.Construction;
    using PRIRORA.TempestDante.IODevice.Control;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// Matches devices by a manufacturer id and one model id, and names them "MP8R" by default.
    /// </summary>
    internal class Mp8rDeviceClassification : DanteDeviceClassification
    {
        [SuppressMessage("StyleCop.CSharp.OrderingRules", "SA1201:ElementsMustAppearInTheCorrectOrder", Justification = "Ignore")]
        private static readonly string manufacturerId = "Focusrit";

        /// <summary>
        /// ModelIds yields only this value, so it is the sole model id this classification offers.
        /// </summary>
        [SuppressMessage("StyleCop.CSharp.OrderingRules", "SA1201:ElementsMustAppearInTheCorrectOrder", Justification = "Ignore")]
        private static readonly Id64 modelId = new Id64(new byte[] { 0, 0, 0, 0, 0, 0, 0, 18 });

        public Mp8rDeviceClassification()
            : base("MP8R")
        {
        }

        public override string ManufacturerId
        {
            get { return manufacturerId; }
        }

        public override IEnumerable<Id64> ModelIds
        {
            // The iterator builds a one-element sequence again each time it is enumerated.
            get { yield return modelId; }
        }

        public override string DefaultName
        {
            get { return "MP8R"; }
        }
    }

    /// <summary>
    /// Besides acting as the device driver, it exposes its parameters through
    /// IHostsDeviceParameters in a writable Monitoring family, with names prefixed "MP8R.".
    /// </summary>
    [DeviceClassification("MP8R", false)]
    [DeviceSpecification(8, 0, 0, 0, 0, 0, ImplementsBrineLinConMonProtocol = true)]
    internal sealed class Mp8rDeviceDriver : BaseDeviceDriver, IHostsDeviceParameters
    {
        [SuppressMessage("StyleCop.CSharp.OrderingRules", "SA1201:ElementsMustAppearInTheCorrectOrder", Justification = "Ignore")]
        private static readonly SeverityTraceSource infoTrace = new SeverityTraceSource("MP8R_DeviceDriver(info)", SourceLevels.Information);

        [SuppressMessage("StyleCop.CSharp.OrderingRules", "SA1201:ElementsMustAppearInTheCorrectOrder", Justification = "Ignore")]
        private static readonly SeverityTraceSource errorTrace = new SeverityTraceSource("MP8R_DeviceDriver", SourceLevels.Error);

        /// <summary>
        /// Only DriverFactory.CreateDevice calls this constructor. Each instance subscribes to
        /// licence changes so it can recheck the read-only state of its own parameters.
        /// </summary>
        private Mp8rDeviceDriver(IHostsDevices host, ushort indexOnHost)
            : base(host, indexOnHost)
        {
            LicensedFeaturesProviderRegistry.Instance.LicensedFeaturesChanged += OnLicensedFeaturesChanged;
        }

        public override SeverityTraceSource Trace
        {
            get { return errorTrace; }
        }

        public override SeverityTraceSource InfoTrace
        {
            get { return infoTrace; }
        }

        bool IHostsDeviceParameters.CanBeWrittenTo
        {
            get { return true; }
        }

        Families IHostsDeviceParameters.Family
        {
            get { return Families.Monitoring; }
        }

        string IHostsDeviceParameters.ParameterNamePrefix
        {
            get { return "MP8R" + '.'; }
        }

        string IHostsDeviceParameters.ParameterNameSuffix
        {
            get { return string.Empty; }
        }

        /// <summary>
        /// The order matters: parameters are attached first, so that the licence check finds and
        /// flags the new parameters before the base class runs. With no primary IO collection,
        /// nothing is attached and the licence update returns early.
        /// </summary>
        protected override void BuildIOParameters()
        {
            DeviceIOCollection ioCollection = GetDeviceIOCollection(SubHostId.Primary);
            if (ioCollection != null)
            {
                // ForEach passes each input's position as index. That position becomes the channel
                // byte in every command and is also the index into ChannelBlocks when unit-change
                // messages arrive.
                ioCollection.Inputs.ForEach(AttachChannelParameters);
            }

            UpdateLicensedReadOnlyState();
            base.BuildIOParameters();
        }

        /// <summary>
        /// Reads the licence once and applies it to every parameter on every input, name and label
        /// included. Unlicensed sets read-only; licensed clears only this licence-keyed flag.
        /// </summary>
        private void UpdateLicensedReadOnlyState()
        {
            bool isLicensed = LicensedFeaturesProviderRegistry.Instance.IsFeatureLicensed(LicensedFeature.BrineLin_MP8R);
            DeviceIOCollection ioCollection = GetDeviceIOCollection(SubHostId.Primary);
            if (ioCollection == null)
            {
                return;
            }

            ioCollection.Inputs.ForEach((io, index) =>
            {
                foreach (var deviceParameter in io.DeviceParameters)
                {
                    // The read-only flag is keyed by "BrineLinMP8RLicence", so it can be set and
                    // cleared independently of other read-only reasons such as the one on the
                    // label.
                    deviceParameter.UpdateReadOnly("BrineLinMP8RLicence", isLicensed == false, true);
                }
            });
        }

        /// <summary>
        /// Ignores the event arguments and recomputes from the registry's current licence state.
        /// </summary>
        private void OnLicensedFeaturesChanged(object sender, EventArgs e)
        {
            UpdateLicensedReadOnlyState();
        }

        /// <summary>
        /// For the input at position index, reads ChannelBlocks[index], so the message must carry a
        /// block for each input. Each of gain, pad and phantom is offered to its parameter. Only
        /// when ProcessNativeValue returns true is the value also recorded as received in the
        /// parameter's manager.
        /// </summary>
        public override void ProcessUnitChangeMessage(UnitChangeMessage message)
        {
            GetDeviceIOCollection(SubHostId.Primary).Inputs.ForEach((io, index) =>
            {
                // The lookup uses the same built name as the context in AttachChannelParameters.
                // If no match is found, namep is null, the result stays null, no received state is
                // recorded and the trace shows an empty result.
                var namep = io.DeviceParameters.FirstOrDefault(parameter => parameter.Name.Equals(this.BuildDeviceParameterName("MicGain")));
                var channel = message.ChannelBlocks[index];
                var gainValue =  channel.Gain;
                var gainResult = namep?.ProcessNativeValue(gainValue);
                // The received timestamp set here is what lets CurrentValue prefer this device
                // value over an older sent one.
                if (gainResult != null && (bool)gainResult)
                {
                    (((ISupportsConMonValueManager)namep).ConMonValueManager as BrineLinConMonValueManager)?.UpdateReceivedState(gainValue);
                }
                this.Trace.TraceInformation($"{index} Gain: {gainValue} (set? = {gainResult})");

                var namep2 = io.DeviceParameters.FirstOrDefault(parameter => parameter.Name.Equals(this.BuildDeviceParameterName("Pad")));
                // Any nonzero pad field becomes true (for example, MicPad 2 gives true), so the
                // value stored as received is a bool like those the switch parameter requests.
                var padValue = channel.MicPad > 0;
                var namep2Result = namep2?.ProcessNativeValue(padValue);
                if (namep2Result != null && (bool)namep2Result)
                {
                    (((ISupportsConMonValueManager)namep2).ConMonValueManager as BrineLinConMonValueManager)?.UpdateReceivedState(padValue);
                }
                this.Trace.TraceInformation($"{index} Pad: {channel.MicPad} (set? = {namep2Result})");

                var namep3 = io.DeviceParameters.FirstOrDefault(parameter => parameter.Name.Equals(this.BuildDeviceParameterName("PhantomPower")));
                var phantomValue = channel.Phantom > 0;
                var namep3Result = namep3?.ProcessNativeValue(phantomValue);
                if (namep3Result != null && (bool)namep3Result)
                {
                    (((ISupportsConMonValueManager)namep3).ConMonValueManager as BrineLinConMonValueManager)?.UpdateReceivedState(phantomValue);
                }
                this.Trace.TraceInformation($"{index} Phantom: {channel.Phantom} (set? = {namep3Result})");
            });
        }

        /// <summary>
        /// Inputs of any other type get no parameters, so the name lookups in
        /// ProcessUnitChangeMessage return null for them.
        /// </summary>
        private void AttachChannelParameters(DeviceIO io, int index)
        {
            var usbChannel = io as GenericDanteDeviceAudioInputChannel;
            if (usbChannel != null)
            {
                var nameP = new StringDeviceParameter(this.BuildDeviceParameterContext("Name"));
                var labelP = new StringDeviceParameter(this.BuildDeviceParameterContext("Label"));
                // The label's read-only flag is keyed by the driver instance, separate from the
                // licence key, so a licence change never makes the label writable.
                labelP.UpdateReadOnly(this, true, true);
                usbChannel.NameParameter = nameP;
                usbChannel.LabelParameter = labelP;
                // These are readwrite
                var gainRange = new DecibelRange { LowerLimitDecibels = 10d, UpperLimitDecibels = 65d };
                // The manager sends the gain as a channel command with the input position cast to
                // a byte. A float gain is truncated to a byte, so 42.7 is sent as 42.
                var gainP = new GainDeviceParameter(this.BuildDeviceParameterContext("MicGain"), gainRange, null, 10f);
                ((ISupportsConMonValueManager)gainP).ConMonValueManager = new BrineLinConMonValueManager(Command.StereoGain, this.ConMonDeviceHost.ConMonDevice as BrineLinConMonDevice, (byte)index);
                // Pad and phantom start as false, and their managers send true as 1 and false as
                // 0.
                var padP = new SwitchDeviceParameter(this.BuildDeviceParameterContext("Pad"), false);
                ((ISupportsConMonValueManager)padP).ConMonValueManager = new BrineLinConMonValueManager(Command.MicPad, this.ConMonDeviceHost.ConMonDevice as BrineLinConMonDevice, (byte)index);
                var phantomP = new SwitchDeviceParameter(this.BuildDeviceParameterContext("PhantomPower"), false);
                ((ISupportsConMonValueManager)phantomP).ConMonValueManager = new BrineLinConMonValueManager(Command.Phantom, this.ConMonDeviceHost.ConMonDevice as BrineLinConMonDevice, (byte)index);

                var parameters = new DeviceParameter[] { nameP, labelP, gainP, padP, phantomP };
                // The propagation policy is configured on all five parameters before they are
                // attached to the input.
                parameters.ConfigureStatePropagationPolicy();

                io.AttachParameters(parameters);
            }
        }

        /// <summary>
        /// Pairs the classification with the driver type and builds a driver for each host slot.
        /// </summary>
        internal sealed class DriverFactory : DeviceDriverFactory
        {
            private readonly DanteDeviceClassification deviceClassification;

            internal DriverFactory(Mp8rDeviceClassification classification)
            {
                this.deviceClassification = classification;
            }

            public override DanteDeviceClassification DeviceClassification
            {
                get { return this.deviceClassification; }
            }

            public override Type DeviceType
            {
                get { return typeof(Mp8rDeviceDriver); }
            }

            protected override DeviceDriverBase CreateDevice(IHostsDevices host, ushort indexOnHost)
            {
                return new Mp8rDeviceDriver(host, indexOnHost);
            }
        }
    }

    /// <summary>
    /// Tracks requested, sent and received values, each with a 64-bit tick stamp, where zero means
    /// never. The stamp order decides whether a send is due and which value is current.
    /// </summary>
    internal class BrineLinConMonValueManager : IConMonValueManager
    {
        /// <summary>
        /// Delay after each send before the deferred re-check in OnRetryDelayElapsed.
        /// </summary>
        private static readonly int retryDelayMilliseconds = 256;
        private readonly BrineLinConMonDevice device;
        private readonly Command command;
        /// <summary>
        /// When null, a device-level command with a short value is sent; when set, a channel
        /// command with a byte value is sent.
        /// </summary>
        private readonly byte? channel;
        private Task pendingRetry;
        private ulong lastSentTicks;
        private object lastSentValue;
        private ulong lastReceivedTicks;
        private object lastReceivedValue;
        private ulong lastRequestedTicks;
        private object requestedValue;

        internal BrineLinConMonValueManager(Command command, BrineLinConMonDevice device, byte? channel = null)
        {
            this.device = device;
            this.command = command;
            this.channel = channel;
        }

        int? IConMonValueManager.LastRequestThreadId
        {
            get { return null; }
        }

        int? IConMonValueManager.ReceivedStateDependencyThreadId
        {
            get { return null; }
        }

        /// <summary>
        /// True only when a request is strictly newer than the last send. A request and a send on
        /// the same tick count as not pending.
        /// </summary>
        private bool HasPendingRequest
        {
            get { return this.lastRequestedTicks > this.lastSentTicks; }
        }

        private bool HasSent
        {
            get { return this.lastSentTicks != 0; }
        }

        private bool HasReceived
        {
            get { return this.lastReceivedTicks != 0; }
        }

        /// <summary>
        /// The newer of sent and received wins, and a tie goes to received. For example, sent at
        /// 500 and received at 700 gives the received value. If nothing was sent or received, the
        /// result is null.
        /// </summary>
        private object CurrentValue
        {
            get
            {
                if (this.HasSent && this.HasReceived)
                {
                    return this.lastSentTicks > this.lastReceivedTicks
                               ? this.lastSentValue
                               : this.lastReceivedValue;
                }

                if (this.HasSent)
                {
                    return this.lastSentValue;
                }

                return this.HasReceived ? this.lastReceivedValue : null;
            }
        }

        /// <summary>
        /// A float is capped at 32767 and truncated by the cast. A bool becomes 1 or 0, and any
        /// other type becomes 0.
        /// </summary>
        private short ToDeviceValue(object value)
        {
            if (value is float)
            {
                var f = (float)value;
                return (short)Math.Min((float)short.MaxValue, f);
            }

            if (value is bool)
            {
                var b = (bool)value;
                return (short)(b ? 1 : 0);
            }

            return 0;
        }

        /// <summary>
        /// Same rules at byte width: 70.9 gives 70 and 300 is capped at 255.
        /// </summary>
        private byte ToChannelValue(object value)
        {
            if (value is float)
            {
                var f = (float)value;
                return (byte)Math.Min((float)byte.MaxValue, f);
            }

            if (value is bool)
            {
                var b = (bool)value;
                return (byte)(b ? 1 : 0);
            }

            return 0;
        }

        /// <summary>
        /// Returns false when nothing has been received, or when the stored value is of another
        /// type than T, such as a bool asked for as a float.
        /// </summary>
        bool IConMonValueManager.GetLastReceivedState<T>(out T value)
        {
            if (this.HasReceived)
            {
                var v = this.lastReceivedValue;
                if (v is T)
                {
                    var t = (T)v;
                    value = t;
                    return true;
                }
            }

            value = default;
            return false;
        }

        /// <summary>
        /// A send happens only if a request is pending and differs from CurrentValue, so
        /// re-requesting the value just confirmed by the device sends nothing. After a send,
        /// lastSentTicks is at least lastRequestedTicks, so the scheduled re-check sends again only
        /// if a newer request arrived during the delay.
        /// </summary>
        private void SendIfChanged()
        {
            var v = this.requestedValue;
            if (this.HasPendingRequest && v.Equals(this.CurrentValue) == false)
            {
                if (this.channel.HasValue)
                {
                    this.device.SendChannelCommand(this.command, this.channel.Value, this.ToChannelValue(this.requestedValue));
                }
                else
                {
                    this.device.SendDeviceCommand(this.command, this.ToDeviceValue(this.requestedValue));
                }

                this.lastSentValue = v;
                this.lastSentTicks = EnvironmentEx.TickCount64;
                // pendingRetry is replaced on each send. RequestSetState reads its completion to
                // decide whether to defer.
                this.pendingRetry = Task.Delay(retryDelayMilliseconds).ContinueWith(this.OnRetryDelayElapsed);
            }
        }

        /// <summary>
        /// Called by the driver for values it has accepted from the device. The newer stamp makes
        /// this value win in CurrentValue over an older sent one.
        /// </summary>
        public void UpdateReceivedState(object value)
        {
            this.lastReceivedTicks = EnvironmentEx.TickCount64;
            this.lastReceivedValue = value;
        }

        /// <summary>
        /// The request is always recorded. With deferIfPending set while a delay is still running,
        /// sending is left to OnRetryDelayElapsed, so only the latest request made during the delay
        /// is sent. The method always returns true.
        /// </summary>
        bool IConMonValueManager.RequestSetState(object value, bool isUserRequest, bool deferIfPending)
        {
            this.lastRequestedTicks = EnvironmentEx.TickCount64;
            this.requestedValue = value;
            if (deferIfPending == false || this.pendingRetry == null || this.pendingRetry.IsCompleted)
            {
                this.SendIfChanged();
            }
            return true;
        }

        /// <summary>
        /// While a request newer than the last send is outstanding, incoming values should not
        /// overwrite it.
        /// </summary>
        bool IConMonValueManager.ShouldApplyReceivedState(object value)
        {
            return this.HasPendingRequest == false;
        }

        /// <summary>
        /// Runs as the continuation of the delay task and applies the same change check as a direct
        /// request.
        /// </summary>
        private void OnRetryDelayElapsed(Task task)
        {
            this.SendIfChanged();
        }
    }
}
