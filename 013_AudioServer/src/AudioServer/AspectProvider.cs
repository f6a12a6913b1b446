/*
 * Ties an ambisonics encoder running in the DSP engine to five user controls: azimuth, elevation
 * and gain knobs, plus output-order and normalisation selectors. The constructor builds the
 * controls with this object as their owner. Each control's UpdateHardware calls back into one of
 * the five public update methods, which convert the control value and write it to the encoder.
 * DisposeMenu takes an encoder from the engine's AmbisonicsEncoders pool and SaveFunction returns
 * it. All of these methods lock cancelList, so allocation, release and parameter writes never
 * interleave, and an update made while no encoder is held does nothing.
 */
using System;
using System.Diagnostics;
using PRIRORA.GenericFunctionLib;
using PRIRORA.AssignerLib;
using PRIRORA.AudioEngineLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using PRIRORA.AudioServer.AudioUtilsLib;
using PRIRORA.AudioServer.Common;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using System.Diagnostics.CodeAnalysis;
using static PRIRORA.AudioServer.AudioUtilsLib.DspEngine;
using PRIRORA.DisplayUtils;
using PRIRORA.Severity;

namespace AudioServer
{
	#region " PathLoader Class "

	/// <summary>
	/// Manager for the Ambisonics Encoder Processing Block.
	/// </summary>
	/// <remarks>
	/// Responsible for defining the user-facing controls and linking their changes to parameter changes in the processing block.
	/// Responsible for managing the allocation of DSP to this block.
	/// Responsible for managing the serialisation of current control values for storing presets.
    /// </remarks>
	partial class AspectProvider : BitmapSettings
	{
        /// <summary>
        /// Shared by every instance; only the five update methods write to it, at Verbose level,
        /// naming the block and the value sent to the DSP.
        /// </summary>
        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("AmbisonicsEncBlock");

        /// <summary>
        /// Typed view of the inherited messageList field. The as cast yields null when that field
        /// is empty or holds another type, and the update methods treat that as no encoder being
        /// allocated.
        /// </summary>
        private AmbisonicsEncoderProcess engine
        {
            get
            {
                return messageList as AmbisonicsEncoderProcess;
            }
            set
            {
                messageList = value;
            }
        }
        #region Audio Routing
        /// <summary>
        /// See <see cref="ProcessingBlockLib.DspProcess.NumInputs"/>
        /// </summary>
        public override Int32 NumInputs { get { return 12; } }
        /// <summary>
        /// See <see cref="ProcessingBlockLib.DspProcess.NumOutputs"/>
        /// </summary>
        public override Int32 NumOutputs { get { return 12; } }
        #endregion
        /// <summary>
        /// The five controls are assigned inside the constructor's StoreFunction calls, which lets
        /// them stay readonly; each one holds this object and forwards its changes back here.
        /// </summary>
        private readonly ReferenceScope           azimuth;
        private readonly OptionsDictionary           elevation;
        private readonly SelectionService           gain;
        private readonly StreamSettings           outputOrder;
        private readonly SymbolTree  outputNormalisation;

		/// <summary>
		/// Gives the one-entry legend for an output-order value from the static arrays below; any
		/// other value yields null, which DeleteView passes on as the switch legend.
		/// </summary>
		private static string[] DisableResource(AmbisonicsComponentOrdering rootUserData)
		{
			switch (rootUserData) {
				case AmbisonicsComponentOrdering.FurseMalham:
					return AspectProvider.keywordsPosition;
				case AmbisonicsComponentOrdering.AmbisonicChannelNumber:
					return AspectProvider.childPropStore;
				default:
					return null;
			}
		}

		/// <summary>
		/// Same mapping for normalisation: Normalised3D, FurseMalham and SemiNormalised3D each get
		/// their own one-entry legend, and any other value gets null.
		/// </summary>
		private static string[] DisableResource(AmbisonicsNormalisation rootUserData)
		{
			switch (rootUserData) {
				case AmbisonicsNormalisation.Normalised3D:
					return AspectProvider.childUrl;
				case AmbisonicsNormalisation.FurseMalham:
					return AspectProvider.firstSession;
				case AmbisonicsNormalisation.SemiNormalised3D:
					return AspectProvider.dataInstance;
				default:
					return null;
			}
		}
		
		/// <summary>
		/// Order matters here: DeleteView reads outputOrder and outputNormalisation, so it has to
		/// run after those fields are set. The static legend arrays declared below are already
		/// filled, because static initialisers run before the first instance constructor.
		/// </summary>
		public AspectProvider(AssignerRegularity nameToken, Int32 reasonCount, AutoSection syncObjectLength)
			: base(nameToken, reasonCount, syncObjectLength, LedColourType.Purple, false, false)
		{
			
			
			StoreFunction(azimuth = new ReferenceScope("AmbisonicsEncoderAzimuth", nameToken, reasonCount, 0, this), null);
			StoreFunction(elevation = new OptionsDictionary("AmbisonicsEncoderElevation", nameToken, reasonCount, 0, this), null);
			StoreFunction(gain = new SelectionService("AmbisonicsEncoderGain", nameToken, reasonCount, 0, this), null);
			
			StoreFunction(outputOrder = new StreamSettings("AmbisonicsEncoderOutputOrder", nameToken, reasonCount, 0, this), null);
			StoreFunction(outputNormalisation = new SymbolTree("AmbisonicsEncoderOutputNorm", nameToken, reasonCount, 0, this), null);
			
			
			this.AddResetFunction("AmbisonicsEncoderReset");
			
            SelectDrive("AmbisonicsEncoderIn", true, PathLoader.OptionsHelper.reasonCount, PRIRORA.DisplayUtils.StandardLegends.FxInLegends);
			
			DeleteView();
		}
		
		/// <summary>
		/// One-entry legend arrays holding each enum value's description text, handed out by
		/// DisableResource to the per-value switches.
		/// </summary>
		static private readonly string[] keywordsPosition = {(AmbisonicsComponentOrdering.FurseMalham).ToDescription()};

		static private readonly string[] childPropStore = {(AmbisonicsComponentOrdering.AmbisonicChannelNumber).ToDescription()};

		static private readonly string[] childUrl = {(AmbisonicsNormalisation.Normalised3D).ToDescription()};

		static private readonly string[] firstSession = {(AmbisonicsNormalisation.FurseMalham).ToDescription()};

		static private readonly string[] dataInstance = {(AmbisonicsNormalisation.SemiNormalised3D).ToDescription()};

		/// <summary>
		/// Builds the switch functions for the two enum controls. Each control gets one cycle
		/// switch, labelled with its nextCategory legend and with no fixed value, then one switch
		/// per enum member. For example, the AmbisonicChannelNumber member yields a switch named
		/// after the output-order function plus ".AmbisonicChannelNumber", with childPropStore as
		/// its legend. The created objects are not kept in any field here.
		/// </summary>
		private void DeleteView()
		{
			new EnumToSwitch<AmbisonicsComponentOrdering>(outputOrder.GenericAssignerFunction.Id, outputOrder.GenericAssignerFunction.Id.Name + ".Cycle", StreamSettings.nextCategory, null, null, AssignerFunctionLocation.Here, null, null, null, true);
			

			foreach (AmbisonicsComponentOrdering rootUserData in (AmbisonicsComponentOrdering[])System.Enum.GetValues(typeof(AmbisonicsComponentOrdering))) {
                new EnumToSwitch<AmbisonicsComponentOrdering>(outputOrder.GenericAssignerFunction.Id, outputOrder.GenericAssignerFunction.Name + "." + rootUserData.ToString(), AspectProvider.DisableResource(rootUserData), rootUserData, AssignerFunctionLocation.Here, null, null, true);
			}

			new EnumToSwitch<AmbisonicsNormalisation>(outputNormalisation.GenericAssignerFunction.Id, outputNormalisation.GenericAssignerFunction.Name + ".Cycle", SymbolTree.nextCategory, null, null, AssignerFunctionLocation.Here, null, null, null, true);

			foreach (AmbisonicsNormalisation rootUserData in (AmbisonicsNormalisation[])System.Enum.GetValues(typeof(AmbisonicsNormalisation))) {
                new EnumToSwitch<AmbisonicsNormalisation>(outputNormalisation.GenericAssignerFunction.Id, outputNormalisation.GenericAssignerFunction.Name + "." + rootUserData.ToString(), AspectProvider.DisableResource(rootUserData), rootUserData, AssignerFunctionLocation.Here, null, null, true);
			}
		}

		#region " DSP Allocation "
		
		[SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters", MessageId = "System.Console.WriteLine(System.String,System.Object,System.Object)")]
		protected override void DisposeMenu()
		{

            lock (cancelList)
            {
                this.engine = PRIRORA.AudioServer.AudioUtilsLib.DspEngine.AddCommand.AmbisonicsEncoders.Allocate();
            }
		}
		
		/// <summary>
		/// Returns the encoder to the pool and clears the reference; the null check makes a
		/// repeated call, or a call with no encoder held, do nothing.
		/// </summary>
		protected override void SaveFunction()
		{

            lock (cancelList)
            {
                if (this.engine != null)
                {
                    PRIRORA.AudioServer.AudioUtilsLib.DspEngine.AddCommand.AmbisonicsEncoders.Free(this.engine);
                    this.engine = null;
                }
            }
		}
		
		
		#endregion
		
		#region " DSP Allocation "
		
		[SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters", MessageId = "System.Console.WriteLine(System.String,System.Object,System.Object,System.Object)")]
		public void ChangeServer()
		{
			lock (cancelList)
			{
				if (this.engine != null)
				{
					Double azimuthConfig = ProcessingBlockUtils.DegreesToRadians(this.azimuth.CurrentRealValue.RealValue);
					this.engine.Azimuth = (Single)(azimuthConfig);
					traceSource.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "UpdateAzimuth called for \"{0} {1}\". Set DSP value Azimuth={2}", Regularity, this.Regular, azimuthConfig);
				}
			}
		}
		
		[SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters", MessageId = "System.Console.WriteLine(System.String,System.Object,System.Object,System.Object)")]
		public void DeployAssembly()
		{
			lock (cancelList)
			{
				if (this.engine != null)
				{
					Double elevationConfig = ProcessingBlockUtils.DegreesToRadians(this.elevation.CurrentRealValue.RealValue);
					this.engine.Elevation = (Single)(elevationConfig);
					traceSource.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "UpdateElevation called for \"{0} {1}\". Set DSP value Elevation={2}", Regularity, this.Regular, elevationConfig);
				}
			}
		}
		
		[SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters", MessageId = "System.Console.WriteLine(System.String,System.Object,System.Object,System.Object)")]
		public void PublishConfig()
		{
			lock (cancelList)
			{
				if (this.engine != null)
				{
					Double gainConfig = ProcessingBlockUtils.DBToGain(this.gain.CurrentRealValue.RealValue);
					this.engine.Gain = (Single)(gainConfig);
					traceSource.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "UpdateGain called for \"{0} {1}\". Set DSP value Gain={2}", Regularity, this.Regular, gainConfig);
				}
			}
		}
		
		[SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters", MessageId = "System.Console.WriteLine(System.String,System.Object,System.Object,System.Object)")]
		public void CleanDirectory()
		{
			lock (cancelList)
			{
				if (this.engine != null)
				{
					this.engine.Normalisation = (AmbisonicsNormalisation)(this.outputNormalisation.CurrentEnumValue.EnumValue);
					traceSource.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "UpdateOutputNormalisation called for \"{0} {1}\". Set DSP value Normalisation={2}", Regularity, this.Regular, this.engine.Normalisation);
				}
			}
		}
		
		[SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters", MessageId = "System.Console.WriteLine(System.String,System.Object,System.Object,System.Object)")]
		public void RebuildMenuItem()
		{
			lock (cancelList)
			{
				if (this.engine != null)
				{
					this.engine.OutputOrder = (AmbisonicsComponentOrdering)(this.outputOrder.CurrentEnumValue.EnumValue);
					traceSource.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "UpdateOutputOrder called for \"{0} {1}\". Set DSP value OutputOrder={2}", Regularity, this.Regular, this.engine.OutputOrder);
				}
			}
		}
		
		#endregion
	}
	#endregion
}
