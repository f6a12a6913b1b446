/*
 * Drives one analogue input channel, with its parameters looked up by AnalogueInputParameterId
 * through GetDeviceParameter. CreateChannels builds the channels numbered from 1. The constructor
 * ties Gain and GainMaximum to the mic/line switch through two NetworkConverter objects. It then
 * attaches lock, audition, mic-mode and auto-pad handlers and a local ownership enforcer, and
 * calls RefreshName. The class serves IAnalogueInputParameterHost and IOwnable through these
 * helpers. Dispose releases every helper and always calls the base Dispose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.DanteStageBox;
using PRIRORA.IODevice.Control;
using PRIRORA.IODevice.Parameter;
using PRIRORA.SolraLor.Domains;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership;

namespace PRIRORA.DanteStageBox.Driver
{
	internal sealed class UncompensatedInputChannelDriver : ContextToken<AnalogueInputParameterId>, IOwnable, IAnalogueInputParameterHost
    {
        private static readonly SeverityTraceSource trace = new SeverityTraceSource ("DanteStageBox.Driver.UncompensatedInputChannelDriver", true);

		private readonly NetworkConverter gain_switch_fader_identity;

		private readonly NetworkConverter gain_top_limit_switch_fader_identity;

		private readonly IDisposable gain_reduction_rename_identity;

		private readonly IDisposable auditable_identity;

		private readonly IDisposable gain_feature_switch_overrider_identity;

		private readonly AutoPadReadOnlyHandler<AnalogueInputParameterId> gain_feature_switch_overrider_identifier;

		private readonly LocalOwnershipEnforcer<AnalogueInputParameterId> local_ownership_enforcer;

		private UncompensatedInputChannelDriver (Slot slot, int channel, ParameterRangeBuilder rangeBuilder) : base (slot, channel, rangeBuilder)
		{
			// The switch is fetched once and shared, so both converters follow the same switch
			// parameter.
			SwitchDeviceParameter micLineSwitch = this.AuditionableSwitchFunction;
			
			this.gain_switch_fader_identity = new NetworkConverter (this.Gain, micLineSwitch);

			this.gain_top_limit_switch_fader_identity = new NetworkConverter (this.GainMaximum, micLineSwitch);

			// The handler is given a method-group delegate, not a fixed parameter, so it can look
			// up any parameter by id later.
			this.gain_reduction_rename_identity = new LockStateHandler<AnalogueInputParameterId> (base.GetDeviceParameter<DeviceParameter>);
			
			// These handlers receive this while the constructor is still running, and
			// local_ownership_enforcer is still unassigned at this point.
			this.auditable_identity = new AuditionAutoReadOnlyHandler<AnalogueInputParameterId> (this);

			this.gain_feature_switch_overrider_identity = new MicModeAutoReadOnlyHandler<AnalogueInputParameterId> (this);
			
			this.gain_feature_switch_overrider_identifier = new AutoPadReadOnlyHandler<AnalogueInputParameterId> (this);
			
			this.local_ownership_enforcer = this.BuildLocalOwnershipEnforcer ();
			
			// RefreshName runs last, after every helper exists.
			this.RefreshName ();
		}
		
        public static UncompensatedInputChannelDriver[] CreateChannels (ResourceImporter importer, Slot slot, ushort count)
        {
            // The channels are 1-based: a count of 3 gives channels 1, 2 and 3, and 0 gives an
            // empty array. Every channel shares importer's ParameterRangeBuilder.
            return Enumerable.ToArray<UncompensatedInputChannelDriver> (Enumerable.Select<int, UncompensatedInputChannelDriver> (Enumerable.Range (1, (int) count), channel => new UncompensatedInputChannelDriver (slot, channel, importer.ParameterRangeBuilder)));
        }

		protected override StringDeviceParameter SaveStreamAndClearCommand
		{
		    get
		    {
		        // The save-stream command is backed by the user-defined name parameter.
		        return base.GetDeviceParameter<StringDeviceParameter> (AnalogueInputParameterId.UserDefinedNameId);
		    }
		}

		public GainDeviceParameter Gain
		{ get { return base.GetDeviceParameter<GainDeviceParameter> (AnalogueInputParameterId.AnalogueInputGainId); } }

        private CompensatedGainDeviceParameter GainMaximum
        {
            get
            {
                return base.GetDeviceParameter<CompensatedGainDeviceParameter> (AnalogueInputParameterId.AnalogueInputGaindBId);
            }
        }

        private SwitchDeviceParameter AuditionableSwitchFunction
        {   get { return base.GetDeviceParameter<SwitchDeviceParameter> (AnalogueInputParameterId.AnalogueInputMicLine); } }
        
        /// <summary>
        /// This is an explicit interface implementation. The iterator yields the gain converter and
        /// then the maximum-gain converter, lazily, on each enumeration.
        /// </summary>
        IEnumerable<NetworkConverter> IAnalogueInputParameterHost.SwitchFaders
        {
            get
            {
                yield return this.gain_switch_fader_identity;
                yield return this.gain_top_limit_switch_fader_identity;
            }
        }

        void IAnalogueInputParameterHost.SetAutoPadParameter(SwitchDeviceParameter autoPad)
		{
		    // This forwards to the auto-pad handler, which exists as soon as construction has
		    // finished.
		    this.gain_feature_switch_overrider_identifier.SetAutoPadParameter (autoPad);
		}
		
		public IEnumerable<LatchingFlagDeviceParameter> LatchingFlags
		{ get { return new AnalogueInputParameterId [] { AnalogueInputParameterId.AnalogueInputPhantomPowerId, AnalogueInputParameterId.AnalogueInputHighPassFilterId }.Select<AnalogueInputParameterId, LatchingFlagDeviceParameter> (base.GetDeviceParameter<LatchingFlagDeviceParameter>); } }

		public override SeverityTraceSource Trace
		{ get { return UncompensatedInputChannelDriver.trace;} }
				
		IOwnershipContext IOwnable.OwnershipContext
		{   get { return this.local_ownership_enforcer.OwnershipContext;} }
   
		/// <summary>
		/// The finally block makes base.Dispose run even if a helper throws. When disposing is
		/// false, the helpers are left untouched.
		/// </summary>
		protected override void Dispose (bool disposing)
		{
            try {
                if (disposing) {
                    this.gain_feature_switch_overrider_identifier.Dispose ();
                    this.gain_feature_switch_overrider_identity.Dispose ();
                    this.auditable_identity.Dispose ();
                    this.gain_reduction_rename_identity.Dispose ();
                    this.local_ownership_enforcer.Dispose ();
                    this.gain_top_limit_switch_fader_identity.Dispose ();
                    this.gain_switch_fader_identity.Dispose ();
                }
            } finally {
                base.Dispose (disposing);
            }
		}
    }
}
