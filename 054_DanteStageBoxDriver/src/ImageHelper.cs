using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.WelveZo;
using PRIRORA.DanteStageBox;
using PRIRORA.IODevice.Control;
using PRIRORA.IODevice.Parameter;
using PRIRORA.SolraLor.Domains;
using PRIRORA.Severity;
using PRIRORA.TempestDante;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership;

namespace PRIRORA.DanteStageBox.Driver
{
    /// <summary>
    /// Provides an implementation of the <see cref="DanteDeviceIO{TParam}"/> interface. I/O driver that deals
    /// with stage boxes that feature gain compensation.
    /// </summary>
    internal sealed class ImageHelper : ConnectionInvoker<AnalogueInputParameterId>, IOwnable, AssistantAttribute
    {
        #region Fields

        /// <summary>
        /// Monitors the mic gain together with the line level switch.
        /// </summary>
        private readonly DialogCollection gainMonitor;

        /// <summary>
        /// Monitors the compensated input gain together with the line level switch.
        /// </summary>
        private readonly DialogCollection compensatedGainMonitor;

        /// <summary>
        /// Keeps the audition parameters read-only while automatic control is active.
        /// </summary>
        private readonly IDisposable auditionHandler;

        /// <summary>
        /// Keeps the mic mode parameters read-only while automatic control is active.
        /// </summary>
        private readonly IDisposable micModeHandler;

        /// <summary>
        /// Keeps the pad parameter read-only while automatic pad is active.
        /// </summary>
        private readonly AutoPadReadOnlyHandler<AnalogueInputParameterId> autoPadHandler;

        /// <summary>
        /// Enforces local ownership of the parameters.
        /// </summary>
        private readonly LocalOwnershipEnforcer<AnalogueInputParameterId> ownershipEnforcer;

        /// <summary>
        /// The trace source used by this driver.
        /// </summary>
        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("DanteStageBox.Driver.UncompensatedInputChannelDriver");

        #endregion

        #region Instantiation and Dispose

        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="ImageHelper" />
        /// class.
        /// </summary>
        private ImageHelper(Slot parentSlot, int slotNumber,
            ParameterRangeBuilder parametersAreaBuilder)
            : base(parentSlot, slotNumber, parametersAreaBuilder)
        {
            // The switch is read once and shared by both monitors, so each gain value is watched
            // together with the same line level state.
            var lineLevelSwitch = LineLevelSwitch;

            // Both monitors are built before the read-only handlers and the ownership enforcer, so
            // they exist before the handlers below are created.
            gainMonitor = new DialogCollection(ListAspectAndDisconnectNetwork,
                lineLevelSwitch);
            compensatedGainMonitor = new DialogCollection(CompensatedInputGain,
                lineLevelSwitch);

            // The handlers receive this instance while the constructor is still running; they see
            // only what has been set up above.
            auditionHandler = new AuditionAutoReadOnlyHandler<AnalogueInputParameterId>(this);
            micModeHandler = new MicModeAutoReadOnlyHandler<AnalogueInputParameterId>(this);
            autoPadHandler = new AutoPadReadOnlyHandler<AnalogueInputParameterId>(this);
            ownershipEnforcer = this.BuildLocalOwnershipEnforcer<AnalogueInputParameterId>();

            // The name is refreshed last, after every monitor, handler and enforcer has been
            // created.
            this.RefreshName();
        }

        /// <summary>
        /// Cleans up any resources being used.
        /// </summary>
        /// <param name="disposing">
        /// <c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only
        ///     unmanaged resources.
        /// </param>
        protected override void Dispose(bool disposing)
        {
            // The try/finally makes the base class dispose even if one of the disposals below
            // throws; later disposals in the list are then skipped.
            try
            {
                // On the finalizer path the managed monitors and handlers are left alone and only
                // the base class cleans up.
                if (!disposing) return;

                // Teardown runs in reverse order of construction: handlers and enforcer first,
                // then the two monitors that were created first.
                this.autoPadHandler.Dispose();
                this.micModeHandler.Dispose();
                this.auditionHandler.Dispose();
                this.ownershipEnforcer.Dispose();
                this.compensatedGainMonitor.Dispose();
                this.gainMonitor.Dispose();
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
        #endregion

        #region Called by Plugin I/O within Tempest Framework


        #region Methods

        /// <summary>
        /// Builds the input channel drivers of a slot.
        /// </summary>
        /// <param name="resourceImporter">
        /// The importer that supplies the parameter range builder.
        /// </param>
        /// <param name="parentSlot">
        /// The parent slot to associate with the new I/O drivers.
        /// </param>
        /// <param name="channelCount">
        /// The number of input channels to create.
        /// </param>
        /// <returns>
        /// An array consisting of one driver per input channel.
        /// </returns>
        public static ImageHelper[] EditFunctionAndDisconnectNetwork(ResourceImporter resourceImporter, Slot parentSlot, ushort channelCount)
        {
           // Slot numbers are 1-based: a channel count of 8 yields drivers for slots 1 to 8, and a
           // count of 0 yields an empty array. All drivers share the importer's single range
           // builder.
           return Enumerable.Range(1, channelCount).Select(slotNumber => new ImageHelper(parentSlot, slotNumber, resourceImporter.ParameterRangeBuilder)).ToArray();
        }

        /// <inheritdoc cref="ConnectionInvoker{TParam}.RegisterResourceAndDisconnectNetwork" />
        protected override StringDeviceParameter RegisterResourceAndDisconnectNetwork
        {
            get { return this.GetDeviceParameter<StringDeviceParameter>(AnalogueInputParameterId.ChannelName); }
        }

        /// <summary>
        /// Gets the mic gain.
        /// </summary>
        /// <value>
        /// The mic gain.
        /// </value>
        public GainDeviceParameter ListAspectAndDisconnectNetwork
        {
            get { return this.GetDeviceParameter<GainDeviceParameter>(AnalogueInputParameterId.Gain); }
        }

        /// <summary>
        /// Processes the specified message.
        /// </summary>
        /// <param name="message">
        /// The message.
        /// </param>
        void AssistantAttribute.CopyStreamAndDisconnectNetwork(SwitchDeviceParameter message)
        {
            // The switch is handed to the auto pad handler, which keeps the pad parameter
            // read-only while automatic pad is active.
            this.autoPadHandler.SetAutoPadParameter(message);
        }

        #endregion

        /// <summary>
        /// Gets the compensated input gain.
        /// </summary>
        /// <value>
        /// The compensated input gain.
        /// </value>
        CompensatedGainDeviceParameter CompensatedInputGain
        {
            get { return this.GetDeviceParameter<CompensatedGainDeviceParameter>(AnalogueInputParameterId.CompensatedInputGain); }
        }

        /// <summary>
        /// Gets the line level switch parameter.
        /// </summary>
        /// <value>
        /// The line level switch parameter.
        /// </value>
        SwitchDeviceParameter LineLevelSwitch
        {
            get { return this.GetDeviceParameter<SwitchDeviceParameter>(AnalogueInputParameterId.LineLevel); }
        }

        /// <summary>
        /// Gets the <see cref="ResetGainCompensationDeviceParameter" /> that corresponds to the current analogue input mode.
        /// </summary>
        /// <value>
        /// The settings.
        /// </value>
        public ResetGainCompensationDeviceParameter IncreaseNodeAndDisconnectNetwork
        {
            // Only the ProgrammedGain mode selects the line-to-max compensation parameter; every
            // other mode falls back to the line-to-min one.
            get { return (AnalogueInputMode)((DeviceParameter)this.GetDeviceParameter<AnalogueInputModeDeviceParameter>(AnalogueInputParameterId.AnalogueInputMode)).Value == AnalogueInputMode.ProgrammedGain ? this.GetDeviceParameter<ResetGainCompensationDeviceParameter>(AnalogueInputParameterId.LineToMaxInputGainCompensation) : this.GetDeviceParameter<ResetGainCompensationDeviceParameter>(AnalogueInputParameterId.LineToMinInputGainCompensation); }
        }

        /// <summary>
        /// Gets the parameters to monitor.
        /// </summary>
        /// <value>
        /// The parameters to monitor.
        /// </value>
        IEnumerable<DialogCollection> AssistantAttribute.ListAndDisconnectNetwork
        {
            get
            {
                // The order is fixed: the mic gain monitor comes first, then the compensated gain
                // monitor.
                yield return this.gainMonitor;
                yield return this.compensatedGainMonitor;
            }
        }
        #endregion

        #region Implementation of I/O Instance Methods

        /// <summary>
        /// Gets the trace source used by this driver.
        /// </summary>
        /// <value>
        /// The trace source.
        /// </value>
        /// <inheritdoc/>
        public override SeverityTraceSource Trace
        {
            // The trace source is static and shared by every channel driver; its name is the one
            // given in its field declaration.
            get { return traceSource; }
        }

        /// <summary>
        /// Gets the ownership context associated with this instance.
        /// </summary>
        /// <value>The ownership context.</value>
        /// <inheritdoc />
        IOwnershipContext IOwnable.OwnershipContext
        {
            // Ownership is taken from the local enforcer, so this returns the context of that
            // enforcer only.
            get { return this.ownershipEnforcer.OwnershipContext; }
        }

        #endregion
    }
    }
