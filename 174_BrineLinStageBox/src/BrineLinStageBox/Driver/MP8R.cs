/*
 * Identifies one Dante device model by manufacturer and model id, and supplies a driver that
 * attaches name, label, mic gain, pad and phantom power parameters to each receive-channel audio
 * input. Gain, pad and phantom parameters each own a BrineLinConMonValueManager that turns
 * requested values into channel commands on the BrineLinConMonDevice. Licence changes set or clear
 * a read-only flag on every channel parameter. Each unit change message is applied channel by
 * channel: device-reported values are pushed into the parameters and, where accepted, recorded as
 * received state in the value managers. A value manager sends a request only when it differs from
 * the latest sent or received value, then checks again after 256 ms so that requests deferred
 * meanwhile still go out.
 */
namespace BrineLinStageBox.Driver
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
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
    using PRIRORA.NetworkTypes.IODevice;
    using PRIRORA.NetworkTypes.LicenceManagerArgs.LicenceFeatures;
    using PRIRORA.BrineLinStageBox.Driver;
    using PRIRORA.Severity;
    using PRIRORA.TempestDante.IODevice;
    using PRIRORA.TempestDante.IODevice.Construction;
    using PRIRORA.TempestDante.IODevice.Control;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// Classification that the base class is given the name "MP8R"; it reports one manufacturer id,
    /// one model id and a fixed default name.
    /// </summary>
    internal class MP8RDeviceClassification : DanteDeviceClassification
    {
        private static readonly string manufacturerId = "Focusrit";
        /// <summary>
        /// Fixed eight-byte Id64; it is the only value ModelIds yields.
        /// </summary>
        private static readonly Id64 modelId = new Id64(new byte[] { 0, 0, 0, 0, 0, 0, 0, 18 });

        public MP8RDeviceClassification()
            : base("MP8R")
        {
        }

        public override string ManufacturerId
        {
            get { return manufacturerId; }
        }

        public override IEnumerable<Id64> ModelIds
        {
            // Iterator with a single yield, so the sequence always has exactly one element.
            get { yield return modelId; }
        }

        public override string DefaultName
        {
            get { return "MP8R"; }
        }
    }

    /// <summary>
    /// Driver for the classified device; it hosts per-channel parameters and reacts both to licence
    /// changes and to unit change messages from the sub-host.
    /// </summary>
    [DeviceClassificationAttribute("MP8R", false)]
    [DeviceSpecificationAttribute(
        8,
        0,
        0,
        0,
        0,
        0,
        ImplementsBrineLinConMonProtocol = true)]
    internal sealed class MP8RDeviceDriver : BaseDeviceDriver, IHostsDeviceParameters
    {
        #region Static Fields

        /// <summary>
        /// Information-level source, exposed through InfoTrace; Trace returns the error-level
        /// source below.
        /// </summary>
        private static readonly SeverityTraceSource infoTraceSource =
            new SeverityTraceSource("MP8R_DeviceDriver(info)", SourceLevels.Information);

        private static readonly SeverityTraceSource traceSource =
            new SeverityTraceSource("MP8R_DeviceDriver", SourceLevels.Error);

        #endregion

        /// <summary>
        /// Private, so instances come only from MP8RDeviceDriverFactory.CreateDevice; the
        /// subscription to the shared licence registry makes every later licence change re-run
        /// UpdateLicensedReadOnlyState on this driver.
        /// </summary>
        private MP8RDeviceDriver(IHostsDevices host, ushort indexOnHost)
            : base(host, indexOnHost)
        {
            LicensedFeaturesProviderRegistry.Instance.LicensedFeaturesChanged +=
                this.OnLicensedFeaturesChanged;
        }

        #region Properties

        public override SeverityTraceSource Trace
        {
            get { return traceSource; }
        }

        public override SeverityTraceSource InfoTrace
        {
            get { return infoTraceSource; }
        }

        /// <summary>
        /// Always reports the hosted parameters as writable; read-only state is set per parameter
        /// instead.
        /// </summary>
        bool IHostsDeviceParameters.CanBeWrittenTo
        {
            get { return true; }
        }

        Families IHostsDeviceParameters.Family
        {
            get { return Families.Generic; }
        }

        string IHostsDeviceParameters.ParameterNamePrefix
        {
            get { return "MP8R."; }
        }

        string IHostsDeviceParameters.ParameterNameSuffix
        {
            get { return string.Empty; }
        }

        #endregion

        #region Instance Members

        /// <summary>
        /// Parameters are attached to each receive input first, so that the licence read-only step
        /// finds them in io.DeviceParameters; if the receive collection is null, both steps do
        /// nothing before the base build runs.
        /// </summary>
        protected override void BuildIOParameters()
        {
            var dictionaryType = this.GetDeviceIOCollection(SubHostId.RxChannel);
            if (dictionaryType != null)
            {
                dictionaryType.Inputs.ForEach(this.AttachChannelParameters);
            }

            this.UpdateLicensedReadOnlyState();
            base.BuildIOParameters();
        }

        private void UpdateLicensedReadOnlyState()
        {
            // The licence is checked once per call and shared by every input; MicPad is the only
            // feature consulted, yet the result applies to all parameters of each input.
            var areEnabled = new LicenceReadOnlyUpdater
                                 {
                                     isLicensed =
                                         LicensedFeaturesProviderRegistry.Instance
                                             .IsFeatureLicensed(LicensedFeature.MicPad)
                                 };
            var dictionaryType = this.GetDeviceIOCollection(SubHostId.RxChannel);
            if (dictionaryType == null)
            {
                return;
            }

            dictionaryType.Inputs.ForEach(areEnabled.Apply);
        }

        private void OnLicensedFeaturesChanged(object sender, EventArgs e)
        {
            this.UpdateLicensedReadOnlyState();
        }

        /// <summary>
        ///     Called when a response or message is received from the sub-host.
        /// </summary>
        /// <param name="message">
        ///     The message.
        /// </param>
        public override void ProcessUnitChangeMessage(UnitChangeMessage message)
        {
            // The applier carries the driver and the message so that the (io, channelIndex)
            // callback can reach them; channelIndex indexes message.ChannelBlocks, so the message
            // needs a block for every receive input.
            var applier = new UnitChangeApplier { driver = this, message = message };
            this.GetDeviceIOCollection(SubHostId.RxChannel).Inputs.ForEach(applier.Apply);
        }

        private void AttachChannelParameters(DeviceIO io, int channelIndex)
        {
            // Only GenericDanteDeviceAudioInputChannel inputs get parameters; other DeviceIO types
            // are passed over without change.
            var shouldCrawlDir = io as GenericDanteDeviceAudioInputChannel;
            if (shouldCrawlDir != null)
            {
                // Create some parameters that can be monitored, and attach them to the IO.
                var nameParameter =
                    new StringDeviceParameter(this.BuildDeviceParameterContext("Name"));
                var labelParameter =
                    new StringDeviceParameter(this.BuildDeviceParameterContext("Label"));
                // The label is made read-only at creation, with the driver instance as the
                // read-only source, which differs from the string source used for the licence.
                labelParameter.UpdateReadOnly(this, true, true);
                shouldCrawlDir.NameParameter = nameParameter;
                shouldCrawlDir.LabelParameter = labelParameter;

                // Gain spans 10 to 65 dB; its value manager sends MICLEVEL for this channel, and
                // channelIndex is cast to byte, so it must stay below 256 to address the right
                // channel.
                var gainParameter = new GainDeviceParameter(
                    this.BuildDeviceParameterContext("MicGain"),
                    new DecibelRange { LowerLimitDecibels = 10d, UpperLimitDecibels = 65d },
                    null,
                    10f) {
                             ConMonValueManager =
                                 new BrineLinConMonValueManager(
                                 Command.MICLEVEL,
                                 this.ConMonDeviceHost.ConMonDevice as BrineLinConMonDevice,
                                 (byte)channelIndex)
                         };

                // Pad starts off, and its value manager sends MICPAD commands for the same channel
                // byte.
                var padState =
                    new SwitchDeviceParameter(this.BuildDeviceParameterContext("Pad"), false)
                        {
                            ConMonValueManager =
                                new BrineLinConMonValueManager(
                                Command.MICPAD,
                                this.ConMonDeviceHost.ConMonDevice as BrineLinConMonDevice,
                                (byte)channelIndex)
                        };

                // Phantom power starts off, and its value manager sends PHANTOM commands for the
                // same channel byte.
                var phantomState =
                    new SwitchDeviceParameter(this.BuildDeviceParameterContext("PhantomPower"), false)
                        {
                            ConMonValueManager =
                                new BrineLinConMonValueManager(
                                Command.PHANTOM,
                                this.ConMonDeviceHost.ConMonDevice as BrineLinConMonDevice,
                                (byte)channelIndex)
                        };

                var parameters = new DeviceParameter[]
                                     {
                                         nameParameter,
                                         labelParameter,
                                         gainParameter,
                                         padState,
                                         phantomState
                                     };
                // The propagation policy is configured across all five parameters together before
                // they are attached to the channel.
                parameters.ConfigureStatePropagationPolicy();
                shouldCrawlDir.AttachParameters(parameters);
            }
        }

        #endregion

        /// <summary>
        /// Factory that pairs the classification with the driver type and is the only caller of the
        /// private driver constructor.
        /// </summary>
        internal sealed class MP8RDeviceDriverFactory : DeviceDriverFactory
        {
            #region Fields

            private readonly DanteDeviceClassification classification;

            #endregion

            internal MP8RDeviceDriverFactory(MP8RDeviceClassification classification)
            {
                this.classification = classification;
            }

            #region Properties

            public override DanteDeviceClassification DeviceClassification
            {
                get { return this.classification; }
            }

            public override Type DeviceType
            {
                get { return typeof(MP8RDeviceDriver); }
            }

            #endregion

            #region Instance Members

            protected override DeviceDriverBase CreateDevice(
                IHostsDevices host,
                ushort indexOnHost)
            {
                return new MP8RDeviceDriver(host, indexOnHost);
            }

            #endregion
        }

        /// <summary>
        /// Holds the licence result so that it can be applied through the (io, channelIndex)
        /// callback shape of ForEach.
        /// </summary>
        private sealed class LicenceReadOnlyUpdater
        {
            #region Fields

            public bool isLicensed;

            #endregion

            internal void Apply(DeviceIO io, int channelIndex)
            {
                foreach (var parameter in io.DeviceParameters)
                {
                    // The fixed string names this read-only source; passing !isLicensed sets it on
                    // every parameter when unlicensed and clears it when licensed.
                    parameter.UpdateReadOnly(
                        "BrineLinMP8RLicence",
                        !this.isLicensed,
                        true);
                }
            }
        }

        /// <summary>
        /// Applies one unit change message to each input; the driver field is needed to rebuild the
        /// parameter names used for matching.
        /// </summary>
        private sealed class UnitChangeApplier
        {
            #region Fields

            public MP8RDeviceDriver driver;

            public UnitChangeMessage message;

            #endregion

            internal void Apply(DeviceIO io, int channelIndex)
            {
                // Gain set if we've asked it to be.
                var gainParameter = io.DeviceParameters.FirstOrDefault(this.IsGainParameter);
                // The gain is read from the message even when no gain parameter exists;
                // gainUpdated is then null, which the check below treats like false.
                var gain = this.message.ChannelBlocks[channelIndex].Gain;
                var gainUpdated = gainParameter?.ProcessNativeValue(gain);
                // Received state is recorded only when the parameter accepted the native value, so
                // a rejected value does not change LatestKnownValue.
                if (gainUpdated == true)
                {
                    (((ISupportsConMonValueManager)gainParameter).ConMonValueManager as BrineLinConMonValueManager)?.UpdateReceivedState(gain);
                }

                MP8RDeviceDriver.traceSource.TraceInformation(
                    $"{channelIndex} Gain: {gain} (set? = {gainUpdated})");

                // Pad set if we've asked it to be.
                var padParameter = io.DeviceParameters.FirstOrDefault(this.IsPadParameter);
                // Any nonzero MicPad counts as on; for example, 2 gives true and 0 gives false.
                var padState = this.message.ChannelBlocks[channelIndex].MicPad > 0;
                var padStateUpdated = padParameter?.ProcessNativeValue(padState);
                if (padStateUpdated == true)
                {
                    (((ISupportsConMonValueManager)padParameter).ConMonValueManager as BrineLinConMonValueManager)?.UpdateReceivedState(padState);
                }

                MP8RDeviceDriver.traceSource.TraceInformation(
                    $"{channelIndex} Pad: {this.message.ChannelBlocks[channelIndex].MicPad} (set? = {padStateUpdated})");

                // Phantom set if we've asked it to be.
                var phantomParameter =
                    io.DeviceParameters.FirstOrDefault(this.IsPhantomParameter);
                // Phantom uses the same nonzero-means-on rule as the pad.
                var phantomState = this.message.ChannelBlocks[channelIndex].Phantom > 0;
                var phantomStateUpdated = phantomParameter?.ProcessNativeValue(phantomState);
                if (phantomStateUpdated == true)
                {
                    (((ISupportsConMonValueManager)phantomParameter).ConMonValueManager as BrineLinConMonValueManager)?.UpdateReceivedState(
                        phantomState);
                }

                MP8RDeviceDriver.traceSource.TraceInformation(
                    $"{channelIndex} Phantom: {this.message.ChannelBlocks[channelIndex].Phantom} (set? = {phantomStateUpdated})");
            }

            /// <summary>
            /// Parameters are matched by their full built name, so the suffix passed here must
            /// equal the one used in BuildDeviceParameterContext.
            /// </summary>
            internal bool IsGainParameter(DeviceParameter parameter)
            {
                return parameter.Name.Equals(
                    this.driver.BuildDeviceParameterName("MicGain"));
            }

            internal bool IsPadParameter(DeviceParameter parameter)
            {
                return parameter.Name.Equals(
                    this.driver.BuildDeviceParameterName("Pad"));
            }

            internal bool IsPhantomParameter(DeviceParameter parameter)
            {
                return parameter.Name.Equals(
                    this.driver.BuildDeviceParameterName("PhantomPower"));
            }
        }
    }

    /// <summary>
    /// Tracks the requested, sent and received values of one command, optionally for one channel,
    /// and decides when a request must be sent to the device.
    /// </summary>
    internal class BrineLinConMonValueManager : IConMonValueManager
    {
        #region Static Fields

        /// <summary>
        /// Length of the wait after each send before pending requests are checked again.
        /// </summary>
        private static readonly int resendDelayMilliseconds = 256;

        #endregion

        #region Fields

        private readonly BrineLinConMonDevice device;

        private readonly Command command;

        /// <summary>
        /// When null, SendIfChanged issues a device-wide command with a short value; otherwise it
        /// issues a channel command with a byte value.
        /// </summary>
        private readonly byte? channel;

        private Task pendingResend;

        /// <summary>
        /// A tick count of zero means nothing has been sent yet; HasSent depends on this, and
        /// lastReceivedTicks follows the same rule.
        /// </summary>
        private ulong lastSentTicks;

        private object lastSentValue;

        private ulong lastReceivedTicks;

        private object lastReceivedValue;

        private ulong lastRequestedTicks;

        private object requestedValue;

        private bool requestPending;

        private readonly object sync = new object();

        #endregion

        internal BrineLinConMonValueManager(
            Command command,
            BrineLinConMonDevice device,
            byte? channel = null)
        {
            this.device = device;
            this.command = command;
            this.channel = channel;
        }

        #region Properties

        int? IConMonValueManager.LastRequestThreadId
        {
            get { return null; }
        }

        int? IConMonValueManager.ReceivedStateDependencyThreadId
        {
            get { return null; }
        }

        private bool HasPendingRequest
        {
            // A request counts as pending until a send carries it. A send clears the flag.
            get { return this.requestPending; }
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
        /// Returns whichever of the sent and received values is newer, and null if there is
        /// neither; for example, sent at tick 1000 and received at 1200 gives the received value,
        /// and equal ticks also give the received value.
        /// </summary>
        private object LatestKnownValue
        {
            get
            {
                if (this.HasSent && this.HasReceived)
                {
                    return this.lastSentTicks > this.lastReceivedTicks
                               ? this.lastSentValue
                               : this.lastReceivedValue;
                }

                return this.HasSent
                           ? this.lastSentValue
                           : (this.HasReceived ? this.lastReceivedValue : null);
            }
        }

        #endregion

        #region Instance Members

        /// <summary>
        /// A float is capped at short.MaxValue and then truncated by the cast, so 40.7f becomes 40;
        /// a bool becomes 1 or 0, and any other type becomes 0.
        /// </summary>
        private short ToDeviceValue(object value)
        {
            if (value is float)
            {
                var floatValue = (float)value;
                return (short)Math.Min(short.MaxValue, floatValue);
            }

            if (value is bool)
            {
                var boolValue = (bool)value;
                return (short)(boolValue ? 1 : 0);
            }

            return 0;
        }

        /// <summary>
        /// Same conversion rules with a byte ceiling, so 300f becomes 255 and 12.9f becomes 12.
        /// </summary>
        private byte ToChannelValue(object value)
        {
            if (value is float)
            {
                var floatValue = (float)value;
                return (byte)Math.Min(byte.MaxValue, floatValue);
            }

            if (value is bool)
            {
                var boolValue = (bool)value;
                return (byte)(boolValue ? 1 : 0);
            }

            return 0;
        }

        /// <summary>
        /// Succeeds only when something has been received and its runtime type is T; a stored float
        /// asked for as bool returns false with default(T).
        /// </summary>
        bool IConMonValueManager.GetLastReceivedState<T>(out T state)
        {
            T receivedState;
            if (this.HasReceived && this.lastReceivedValue is T)
            {
                receivedState = (T)this.lastReceivedValue;
                state = receivedState;
                return true;
            }

            state = default(T);
            return false;
        }

        /// <summary>
        /// Runs under the lock: a pending request that differs from LatestKnownValue is sent,
        /// recorded as sent and cleared, and a recheck is scheduled. A pending request equal to
        /// that value is only cleared; for example, a request for true after true was received
        /// sends nothing.
        /// </summary>
        private void SendIfChanged()
        {
            lock (this.sync)
            {
                var d = this.requestedValue;

                if (this.HasPendingRequest && !d.Equals(this.LatestKnownValue))
                {
                    if (this.channel.HasValue)
                    {
                        this.device.SendChannelCommand(
                            this.command,
                            this.channel.Value,
                            this.ToChannelValue(this.requestedValue));
                    }
                    else
                    {
                        this.device.SendDeviceCommand(
                            this.command,
                            this.ToDeviceValue(this.requestedValue));
                    }

                    this.lastSentValue = d;
                    this.lastSentTicks = EnvironmentEx.TickCount64;
                    this.requestPending = false;

                    // The continuation calls SendIfChanged again, which sends only if a new,
                    // differing request arrived during the delay; otherwise the chain of rechecks
                    // stops there.
                    this.pendingResend = Task.Delay(resendDelayMilliseconds).ContinueWith(this.OnResendDelayElapsed);
                }
                else if (this.HasPendingRequest)
                {
                    this.requestPending = false;
                }
            }
        }

        /// <summary>
        /// Stamping the time lets LatestKnownValue prefer this value over any older send.
        /// </summary>
        public void UpdateReceivedState(object state)
        {
            this.lastReceivedTicks = EnvironmentEx.TickCount64;
            this.lastReceivedValue = state;
        }

        /// <summary>
        /// Records the request and sends it at once, unless the caller asked to wait and a resend
        /// delay is still running; in that case the delay's continuation sends the latest value, so
        /// repeated requests during the wait collapse into one send. The method always returns
        /// true.
        /// </summary>
        bool IConMonValueManager.RequestSetState(object state, bool userInitiated, bool waitForPendingSend)
        {
            lock (this.sync)
            {
                this.lastRequestedTicks = EnvironmentEx.TickCount64;
                this.requestedValue = state;
                this.requestPending = true;

                if (!waitForPendingSend || this.pendingResend == null || this.pendingResend.IsCompleted)
                {
                    this.SendIfChanged();
                }
            }

            return true;
        }

        /// <summary>
        /// Device-reported state is not applied while a request is waiting to be sent, so an older
        /// report cannot overwrite a value the user has just asked for.
        /// </summary>
        bool IConMonValueManager.ShouldApplyReceivedState(object state)
        {
            return !this.HasPendingRequest;
        }

        private void OnResendDelayElapsed(Task task)
        {
            this.SendIfChanged();
        }

        #endregion
    }
}
