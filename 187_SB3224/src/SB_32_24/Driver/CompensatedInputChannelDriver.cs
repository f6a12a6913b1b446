/*
 * Models one mono analogue input channel whose domains come from a compensated channel builder,
 * made only by the static CreateChannels factory with one driver per consecutive channel number.
 * It exposes phantom power, mic and line gain with their compensation points, pad, names and two
 * flag parameters from private fields. ConfigureLineCompensationModifier applies a single maximum
 * modifier to both gain handlers. Unlike the plain analogue input driver, it has no mode
 * parameter, snapshot support, ownership enforcer or Dispose override.
 */
using System;
using System.Linq;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.Severity;
using PRIRORA.SolraLor.Domains;
using PRIRORA.IODevice.Control;
using PRIRORA.IODevice.HardwareSpecific.Notifications;
using PRIRORA.IODevice.Parameter;
using PRIRORA.IODevice.Routing;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.SB_32_24.Driver;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.UtilsLib;
 
namespace SB_32_24.Driver
{
	internal sealed class CompensatedInputChannelDriver : AudioInputChannel, ITransmittedChannel
	{
		#region Instance Management

		/// <summary>
		/// The constructor is private, so drivers come only from CreateChannels; the compensated
		/// domains builder binds each one to its slot and number as a mono input.
		/// </summary>
		private CompensatedInputChannelDriver(Slot slot, int number)
			: base(new CompensatedAudioChannelDomainsBuilder(slot, number, 1,IoStyle.MonoInput))
		{
		}
		
		/// <summary>
		/// Channel numbers run from firstNumber to firstNumber + count - 1; for example,
		/// firstNumber 8 and count 2 give channels 8 and 9. Widening ushort to int keeps
		/// Enumerable.Range free of overflow.
		/// </summary>
		public static CompensatedInputChannelDriver[] CreateChannels(Slot slot, ushort firstNumber, ushort count)
		{
			PriroraAssert.Assert(slot != null, "slot != null");
			var result = Enumerable.Range(firstNumber, count)
			                       .Select(i => new CompensatedInputChannelDriver(slot, i))
			                       .ToArray();
			// Both asserts always hold, because Range and Select produce exactly count freshly
			// constructed drivers.
			PriroraAssert.Assert(result.Length == count, "returnValue.Length == count");															   
			PriroraAssert.Assert(PriroraAssert.ForAll(result, s => s != null), "One or more result entries are null.");
			
			return result;
		}

		#endregion

		#region Public Members

		public BoolDeviceParameter<bool> PhantomPowerParameter
		{
			get {return phantomPowerParameter;}
		}

		protected override string ParameterNamePrefix
		{
			get {return "SB_32_24.CompensatedAnalogueInput.";}
		}
		
		public override IBuildsRenraTroDeviceParameters GetRenraTroDeviceParametersBuilder()
		{
			return conMonParametersBuilder;
		}
		
		#region Parameters

		public override StringDeviceParameter DefaultNameParameter
		{
			get {return defaultNameParameter;}
		}

		public override StringDeviceParameter NameParameter
		{
			get {return nameParameter;}
		}
	
		/// <summary>
		/// Mic and line gain each pair with their own compensation-point parameter, and only this
		/// class can assign them.
		/// </summary>
		internal GainDeviceParameter MicGainParameter { get; private set; }
		private CompensatedGainDeviceParameter MicGainCompensationPointParameter { get; set; }
		private SwitchDeviceParameter PadParameter { get; set; }

		internal GainDeviceParameter LineGainParameter { get; private set; }
		private CompensatedGainDeviceParameter LineGainCompensationPointParameter { get; set; }

		/// <summary>
		/// The max modifier is shared by the mic and line handlers, and the minimum is passed as
		/// null. Both handler fields must be set before this call, or it fails on the first one.
		/// </summary>
		public void ConfigureLineCompensationModifier(IntDeviceParameter maxLineCompensationModifier)
		{
			PriroraAssert.Assert(maxLineCompensationModifier != null);
			micGainAdjustmentHandler.ConfigureDeviceGainRangeModifiers(minLineCompensationModifierParameter: null,
			                                           maxLineCompensationModifierParameter: maxLineCompensationModifier);
			lineGainAdjustmentHandler.ConfigureDeviceGainRangeModifiers(minLineCompensationModifierParameter: null,
			                                          maxLineCompensationModifierParameter: maxLineCompensationModifier);
		}

		#region Ownership and Flags

		public override System.Nullable<PRIRORA.WelveZo.Ownership.DomainId> OwnershipDomainId
		{
			// Gain is always the ownership domain reported, whatever the channel's state.
			get { return new System.Nullable<PRIRORA.WelveZo.Ownership.DomainId>(PRIRORA.WelveZo.Ownership.DomainId.Gain); }
		}

		public System.Collections.Generic.IEnumerable<BoolDeviceParameter<bool> > FlagParameters
		{
			// A fresh array is returned on each get, in the fixed order overload flag, then
			// latching flag.
			get { return new BoolDeviceParameter<bool>[]{signalOverloadFlagParameter, latchingFlagParameter}; }
		}

		#endregion

		#endregion

		#endregion

		#region Instance State

		public override SeverityTraceSource Trace
		{
			get {return traceSource;}
		}
		#endregion
	
		#region Static Resources

		// Defining/initialising the trace as shown ensures that it will appear under that name in the trace files.
		private static readonly SeverityTraceSource traceSource =
			new SeverityTraceSource("SB_32_24.Driver.CompensatedInputChannelDriver");

		#endregion

		#region Components

		private IBuildsRenraTroDeviceParameters conMonParametersBuilder;
		private SwitchDeviceParameter phantomPowerParameter;
		private SignalOverloadFlagDeviceParameter signalOverloadFlagParameter;
		private LatchingFlagDeviceParameter latchingFlagParameter;
		private GainAdjustmentHandler micGainAdjustmentHandler;
		private GainAdjustmentHandler lineGainAdjustmentHandler;
		private StringDeviceParameter defaultNameParameter;
		private StringDeviceParameter nameParameter;

		#endregion
	}
}
