/*
 * Groups a microphone gain value with the controls used while calibrating its gain compensation,
 * plus a reference to an outside source of compensation clip flags. The constructor creates every
 * child control itself and hands each one to AddChildren, so none is null after construction and
 * none can be replaced from outside. The clip flag source is the only object supplied by the
 * caller, and it is held until Dispose runs.
 */
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UIFramework.Assigner.Annotations;
using PRIRORA.TempestDante.IODevice.ViewModels;
using PRIRORA.TempestDante.IODevice.ViewModels.Interfaces;

namespace PRIRORA.DanteStageBoxGUI.ViewModels
{
	/// <summary>
	/// Contains the mic gain control and it's secondary value (when in calibration mode)
	/// </summary>
	public class MicGainValueViewModel : ContainerViewModel, ISelectableRealValue, IHasGainCompensation, IHasGainCompensationCalibration
	{
		/// <summary>
		/// Each backing field is written once, in the constructor, through the private setter of
		/// its property.
		/// </summary>
		private LedSwitchAssignerControlViewModel _selectViewModel;
		private RealAssignerControlViewModel _realValueViewModel;
		private IHasCompensationSignalClipFlags _signalClipFlags;
		private LedSwitchAssignerControlViewModel _nudgeDecrement;
		private LedSwitchAssignerControlViewModel _nudgeIncrement;
		private LedAssignerControlViewModel _trimLedStatus;
		private LedSwitchAssignerControlViewModel _compensationGainReCal;
		private RealAssignerControlViewModel _compensationGainPoint;
		private LabelDisplayViewModel _compensatingTrim;

		/// <summary>
		/// Initializes a new instance of the <see cref="MicGainValueViewModel"/> class.
		/// </summary>
		/// <param name="signalClipFlags"></param>
		public MicGainValueViewModel(IHasCompensationSignalClipFlags signalClipFlags)
		{
			// Kept exactly as given; no null check is made, so a null argument leaves
			// SignalClipFlags null for the life of the object.
			SignalClipFlags = signalClipFlags;
			// Each assignment inside the argument list sets the property and passes that same
			// instance to AddChildren, so the properties and the child list refer to identical
			// objects.
			AddChildren(
				SelectViewModel = new LedSwitchAssignerControlViewModel(),
				RealValueViewModel = new RealAssignerControlViewModel(),
				CompensationGainPoint = new RealAssignerControlViewModel(),
				CompensationGainReCal = new LedSwitchAssignerControlViewModel(),
				NudgeDecrement = new LedSwitchAssignerControlViewModel(),
				NudgeIncrement = new LedSwitchAssignerControlViewModel(),
				TrimLedStatus = new LedAssignerControlViewModel(),
				CompensatingTrim = new LabelDisplayViewModel());
		}

		[AssignableControl("Select")]
		public LedSwitchAssignerControlViewModel SelectViewModel
		{
			get { return _selectViewModel; }
			private set { _selectViewModel = value; }
		}

		/// <summary>
		/// Not a separate control: it returns the CompensationGainPoint instance, so reading or
		/// writing the secondary value always works on the compensation point itself.
		/// </summary>
		public RealAssignerControlViewModel SecondaryRealValueViewModel
		{
			get { return CompensationGainPoint; }
		}

		[AssignableControl("Value", "MicGain")]
		public RealAssignerControlViewModel RealValueViewModel
		{
			get { return _realValueViewModel; }
			private set { _realValueViewModel = value; }
		}

		public IHasCompensationSignalClipFlags SignalClipFlags
		{
			get { return _signalClipFlags; }
			private set { _signalClipFlags = value; }
		}

		[AssignableControl("NudgeDecrement", "MicGainCompensationPoint.NudgeDecrement")]
		public LedSwitchAssignerControlViewModel NudgeDecrement
		{
			get { return _nudgeDecrement; }
			private set { _nudgeDecrement = value; }
		}

		[AssignableControl("NudgeIncrement", "MicGainCompensationPoint.NudgeIncrement")]
		public LedSwitchAssignerControlViewModel NudgeIncrement
		{
			get { return _nudgeIncrement; }
			private set { _nudgeIncrement = value; }
		}

		[AssignableControl("TrimLedStatus", "MicGainCompensatingTrim.LedStatus")]
		public LedAssignerControlViewModel TrimLedStatus
		{
			get { return _trimLedStatus; }
			private set { _trimLedStatus = value; }
		}

		[AssignableControl("ResetMicGainCompensation")]
		public LedSwitchAssignerControlViewModel CompensationGainReCal
		{
			get { return _compensationGainReCal; }
			private set { _compensationGainReCal = value; }
		}

		[AssignableControl("MicGainCompensationPoint")]
		public RealAssignerControlViewModel CompensationGainPoint
		{
			get { return _compensationGainPoint; }
			private set { _compensationGainPoint = value; }
		}

		[AssignableControl("MicGainCompensatingTrim")]
		public LabelDisplayViewModel CompensatingTrim
		{
			get { return _compensatingTrim; }
			private set { _compensatingTrim = value; }
		}

		/// <summary>
		/// The clip flag reference is dropped only on explicit disposal, and base.Dispose sits in
		/// finally so the base cleanup still runs if the clearing step throws.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			try
			{
				if (disposing)
				{
					SignalClipFlags = null;
				}
			}
			finally
			{
				base.Dispose(disposing);
			}
		}
	}
}
