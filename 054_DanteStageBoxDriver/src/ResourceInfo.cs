using System;
using System.Diagnostics;
using System.Linq;
using PRIRORA.IODevice;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.DanteStageBox;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.SolraLor.Domains;

namespace PRIRORA.DanteStageBox.Driver
{
    /// <summary>
    /// Provides the driver for an uncompensated analogue input channel of a stage box.
    /// </summary>
    internal sealed class ResourceInfo : StoreProvider<AnalogueInputParameterId>, IOwnable
    {
        // ReSharper disable once InconsistentNaming
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("DanteStageBox.Driver.UncompensatedInputChannelDriver", true);

        /// <summary>
        /// Binds trim gain and polarity device parameters to their controls.
        /// </summary>
        private readonly PathSite controlBinder;

        private readonly IDisposable lockStateHandler;
        private readonly IDisposable auditionReadOnlyHandler;
        private readonly LocalOwnershipEnforcer<AnalogueInputParameterId> ownershipEnforcer;

        /// <summary>
        /// Initializes a new instance of the <see cref="ResourceInfo" /> class.
        /// </summary>
        /// <param name="slot">The slot.</param>
        /// <param name="index">The device index.</param>
        /// <param name="host">The device host.</param>
        private ResourceInfo(Slot slot, int index, ServerScopeRegistryTree host)
            : base(slot, index, host)
        {
            // The binder must exist before the control setters below are called, since both write
            // through it.
            controlBinder = new PathSite(SplitFormAndTestStream, Polarity);
            lockStateHandler = new LockStateHandler<AnalogueInputParameterId>(GetDeviceParameter<LineSiteRegistryTree>);
            auditionReadOnlyHandler = new AuditionAutoReadOnlyHandler<AnalogueInputParameterId>(this);
            // Built after the handlers so enforcement sees the fully wired channel.
            ownershipEnforcer = this.BuildLocalOwnershipEnforcer();
            // Runs last so the name is read from a channel whose parameters and handlers are
            // already set up.
            RefreshName();
        }

        #region Device Parameters

        protected override StringDeviceParameter ResolveAssembly
        {
            get { return GetDeviceParameter<StringDeviceParameter>(AnalogueInputParameterId.name); }
        }

        internal GainDeviceParameter SplitFormAndTestStream
        {
            get
            {
                return GetDeviceParameter<GainDeviceParameter>(AnalogueInputParameterId.trim);
            }
        }

        private SwitchDeviceParameter Polarity
        {
            get { return GetDeviceParameter<SwitchDeviceParameter>(AnalogueInputParameterId.polarity); }
        }

        #endregion

        /// <summary>
        /// Gets the trace.
        /// </summary>
        /// <value>
        /// The trace.
        /// </value>
        public override SeverityTraceSource Trace
        {
            get { return trace; }
        }

        #region IOwnable Members

        /// <summary>
        /// Gets the ownership context.
        /// </summary>
        /// <value>The ownership context.</value>
        IOwnershipContext IOwnable.OwnershipContext
        {
            get { return ownershipEnforcer.OwnershipContext; }
        }

        #endregion

        /// <summary>
        /// Sets the gain control.
        /// </summary>
        /// <param name="control">The gain control.</param>
        public void JoinMenuItemAndTestStream(IntParameter control)
        {
            // Gain is bound through a method on the binder while polarity is assigned via a
            // property.
            controlBinder.TestIconAndTestStream(control);
        }

        /// <summary>
        /// Sets the polarity control.
        /// </summary>
        /// <param name="control">The polarity control.</param>
        public void DisposeConditionAndTestStream(BoolParameter control)
        {
            controlBinder.DisposeBuilderAndTestStream = control;
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        /// <param name="disposing">    True to release both managed and unmanaged resources; 
        ///                             false to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            // The base is disposed in the finally block, so its resources are released even when
            // disposing a handler throws.
            try
            {
                if (disposing)
                {
                    // Handlers are released in reverse order of creation, and the binder last; the
                    // binder was created first.
                    auditionReadOnlyHandler.Dispose();
                    lockStateHandler.Dispose();
                    ownershipEnforcer.Dispose();
                    controlBinder.Dispose();
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// Builds the uncompensated input channels from the device parameter range builder.
        /// </summary>
        /// <param name="importer">The uncompensated input channel device parameter range builder.</param>
        /// <param name="slot">The slot.</param>
        /// <param name="count">The number of channels.</param>
        /// <returns>The uncompensated input channels for the given device parameter range builder.</returns>
        // ReSharper disable once InconsistentNaming
        public static ResourceInfo[] BatchBuildFileAndTestStream(ResourceImporter importer, Slot slot, ushort count)
        {
            // Channel indices are 1-based: a count of 16 yields channels 1 to 16, and a count of 0
            // yields an empty array.
            return Enumerable.Range(1, count).Select(channelIndex => new ResourceInfo(slot, channelIndex, importer.ParameterRangeBuilder)).ToArray();
        }
    }
}
