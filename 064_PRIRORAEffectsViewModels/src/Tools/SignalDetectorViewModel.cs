using System.Collections.Generic;
using PRIRORA.MeterSlotsLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Enums.Displays;
using PRIRORA.TalbeVik.Laws;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using Options;

namespace PRIRORA.Effects.ViewModels.Tools
{
	#region Class SignalDetectorViewModel
	/// <summary>
	/// View models for the Signal Detector tool inside the Effects Rack
	/// </summary>
	public class SignalDetectorViewModel :
		UIFramework.Assigner.ContainerViewModel,
		ILoadsInAssignerScope
	{
		#region Constructors
		/// <summary>
		/// Initializes a new instance of the SignalDetectorViewModel class.
		/// </summary>
		/// <param name="makeLabelViewModels">True to make a label view model for the threshold meter,
		/// used in Matrix Display.</param>
		public SignalDetectorViewModel(bool makeLabelViewModels = false)
		{
            // The meter type is chosen once from the console family. Broadcast consoles use the
            // large fibre meter. The value is stored so the threshold law below and
            // SignalDetectorMeterType agree.
            signalDetectorMeterType = Options.Options.IsBroadcastFamily ? MeterDisplayType.SignalLarge : MeterDisplayType.SignalSmall;
            // Only Live consoles get an explicit logarithmic scale. The other families pass null,
            // which leaves the scale choice to MeterScaleLaw.
            signalDetectorMeterScale = Options.Options.IsLiveFamily ? MeterScale.LiveSignalMinus42Sensitivity : (MeterScale?)null; 
			AddChildren(
					bypass = new LedSwitchAssignerControlViewModel(),
					threshold = new SelectableRealAssignerControlData(),
					thresholdMarker = new RealAssignerControlViewModel(),
					meter = new MeterViewModel(),
					signalIsPresentLed = new LedAssignerControlViewModel());

			// The label is created only when requested, so ThresholdLabel stays null otherwise.
			// LoadInScope checks for that before registering it.
			if (makeLabelViewModels)
			{
				AddChildren(thresholdLabel = new LabelDisplayViewModel());
			}

			// One law instance is shared by the threshold control and the hidden marker. This
			// makes a threshold value land at the same meter position as the marker drawn on the
			// meter. The law covers 0 to 10 and is built from the meter type and scale chosen
			// above, so those must be set first.
			MeterScaleLaw law = new MeterScaleLaw(SignalDetectorMeterType, 0, 10, SignalDetectorMeterScale);      
			Threshold.RealValueViewModel.SetPreferredLaw(law);
            ThresholdMarker.SetPreferredLaw(law);
		}
		#endregion

		#region Parameterless Properties
		/// <summary>
		/// Gets a value indicating the type of effect within the effects rack.
		/// </summary>
		public EffectsRackType EffectType
		{
			get
			{
				return EffectsRackType.SignalDetector;
			}
		}

		/// <summary>
		/// Gets the type of meter used in the signal detector.
		/// </summary>
		public MeterSlotsLib.MeterDisplayType SignalDetectorMeterType
		{
			get
			{
				return signalDetectorMeterType;
			}
		}

        /// <summary>
        /// Gets the scale of the meter used in the signal detector.
        /// </summary>
        private MeterScale? SignalDetectorMeterScale
        {
            get
            {
                return signalDetectorMeterScale;
            }
        }

		/// <summary>
		/// Gets the 'SignalDetector On' button.
		/// </summary>
		public LedSwitchAssignerControlViewModel Bypass
		{
			get
			{
				return bypass;
			}
		}

		/// <summary>
		/// Gets the Signal Detector 'Threshold' adjust control.
		/// </summary>
		public SelectableRealAssignerControlData Threshold
		{
			get
			{
				return threshold;
			}
		}

		/// <summary>
		/// Gets the Signal Detector 'hidden' threshold marker.
		/// </summary>
		public RealAssignerControlViewModel ThresholdMarker
		{
			get
			{
				return thresholdMarker;
			}
		}

		/// <summary>
		/// Gets the Signal Detector Meter.
		/// </summary>
		public MeterViewModel Meter
		{
			get
			{
				return meter;
			}
		}

		/// <summary>
		/// Gets the Signal Detector 'Signal is Present' LED.
		/// </summary>
		public LedAssignerControlViewModel SignalIsPresentLed
		{
			get
			{
				return signalIsPresentLed;
			}
		}

		/// <summary>
		/// Gets the the label for 'Threshold'.
		/// </summary>
		/// <remarks> Only available if created with the makeLabelViewModels flag, otherwise it is
		/// null. This label is required for Matrix Display, but not for EFX MDECS.</remarks>
		public LabelDisplayViewModel ThresholdLabel
		{
			get
			{
				return thresholdLabel;
			}
		}
		#endregion

		/// <summary>
		/// Links the sub-view models to the supplied assigner scope for driving them.
		/// </summary>
		/// <param name="assignerScope">Assigner scope that receives notifications of
		/// value changes from SCP for this effect type.</param>
		public void LoadInScope(AssignerScope assignerScope)
		{
			Extensions.BuildAssignerControls(assignerScope, new Dictionary<IBuildsAssignerControl, string>
				{
					{ Threshold, "Threshold" },
					{ Bypass, "Bypass" },
					{ Meter, "Meter" },
					{ ThresholdMarker, "ThresholdMarker" },
					{ SignalIsPresentLed, "SignalIsPresentLed" }
				});

			// ThresholdLabel is null unless the constructor was called with makeLabelViewModels
			// set, and registering a null control would fail.
			if (ThresholdLabel != null)
			{
				Extensions.BuildAssignerControl(assignerScope, ThresholdLabel, "ThresholdLabel");
			}
		}

		#region Private Fields
		private readonly MeterSlotsLib.MeterDisplayType signalDetectorMeterType;
		private readonly MeterScale? signalDetectorMeterScale;
		private readonly LedSwitchAssignerControlViewModel bypass;
		private readonly SelectableRealAssignerControlData threshold;
		private readonly RealAssignerControlViewModel thresholdMarker;
		private readonly MeterViewModel meter;
		private readonly LedAssignerControlViewModel signalIsPresentLed;
		private readonly LabelDisplayViewModel thresholdLabel;
		#endregion
	}
	#endregion SignalDetectorViewModel
}
