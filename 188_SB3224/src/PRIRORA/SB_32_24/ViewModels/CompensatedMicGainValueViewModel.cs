/*
 * The mic gain value of a compensated input channel, built the same way as the line gain value but
 * bound to the mic assigner names. The constructor creates and registers a select switch, the mic
 * gain control, a compensation point control and a compensating trim label.
 * SecondaryRealValueViewModel returns the same instance as CompensationGainPoint. The channel's
 * clip flag owner is kept as a plain reference, not as a child, and is cleared on explicit
 * disposal.
 */
using PRIRORA.TempestDante.IODevice.ViewModels;
using PRIRORA.TempestDante.IODevice.ViewModels.Interfaces;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UIFramework.Assigner.Annotations;
using PRIRORA.UtilsLib;

namespace PRIRORA.SB_32_24.ViewModels
{
	/// <inheritdoc cref="IHasGainCompensation" />
	public class CompensatedMicGainValueViewModel 
		: ContainerViewModel
		, ISelectableRealValue
		, IHasGainCompensation
	{
		/// <inheritdoc />
		[AssignableControl("Select", null)]
		public LedSwitchAssignerControlViewModel SelectViewModel
		{
			get { return selectViewModel; }
			private set { selectViewModel = value; }
		}
		private LedSwitchAssignerControlViewModel selectViewModel;

		/// <inheritdoc />
		public RealAssignerControlViewModel SecondaryRealValueViewModel
		{
			// Returns the compensation point control itself, with no separate field behind it.
			get { return CompensationGainPoint; }
		}

		/// <inheritdoc />
		[AssignableControl("MicGain", "SB_32_24.CompensatedAnalogueInput.MicGain")]
		public RealAssignerControlViewModel RealValueViewModel
		{
			get { return realValueViewModel; }
			private set { realValueViewModel = value; }
		}
		private RealAssignerControlViewModel realValueViewModel;

		/// <inheritdoc />
		public IHasCompensationSignalClipFlags SignalClipFlags
		{
			get { return signalClipFlags; }
			private set { signalClipFlags = value; }
		}
		private IHasCompensationSignalClipFlags signalClipFlags;

		/// <inheritdoc />
		[AssignableControl("MicGainCompensationPoint", "SB_32_24.CompensatedAnalogueInput.MicGainCompensationPoint")]
		public RealAssignerControlViewModel CompensationGainPoint
		{
			get { return compensationGainPoint; }
			private set { compensationGainPoint = value; }
		}
		private RealAssignerControlViewModel compensationGainPoint;

		/// <inheritdoc />
		[AssignableControl("MicGainCompensatingTrim", "SB_32_24.CompensatedAnalogueInput.MicGainCompensatingTrim")]
		public LabelDisplayViewModel CompensatingTrim
		{
			get { return compensatingTrim; }
			private set { compensatingTrim = value; }
		}
		private LabelDisplayViewModel compensatingTrim;

		/// <summary>
		/// Constructs an instance of <see cref="CompensatedMicGainValueViewModel"/>.
		/// </summary>
		/// <param name="signalClipFlags">Reference to the corresponding Analogue Input's 
		/// signal level clip flags</param>
		public CompensatedMicGainValueViewModel(IHasCompensationSignalClipFlags signalClipFlags)
		{
			// A precondition: a clip flag owner is required.
			PriroraAssert.Assert(signalClipFlags != null);
			SignalClipFlags = signalClipFlags;
			// The clip flag owner is excluded from AddChildren because this object only refers to
			// it.
			AddChildren(SelectViewModel = new LedSwitchAssignerControlViewModel(),
						RealValueViewModel = new RealAssignerControlViewModel(),
						CompensationGainPoint = new RealAssignerControlViewModel(),
						CompensatingTrim = new LabelDisplayViewModel());
		}

		/// <inheritdoc />
		protected override void Dispose(bool disposing)
		{
			// Drops the clip flag reference when disposing is true. The finally block guarantees
			// base.Dispose always runs afterwards.
			try
			{
				if (disposing)
					SignalClipFlags = null;
			}
			finally
			{
				base.Dispose(disposing);
			}
		}
	}
}
