/*
 * Represents a selectable line-gain value with gain compensation for an analogue input. The
 * constructor requires a non-null source of signal clip flags and keeps a reference to it. It then
 * registers four children: a select switch, the gain value, the compensation gain point and a
 * compensating-trim label. SecondaryRealValueViewModel is another name for the compensation point,
 * not a separate control.
 */
using System.ComponentModel;
using PRIRORA.TempestDante.IODevice.ViewModels;
using PRIRORA.TempestDante.IODevice.ViewModels.Interfaces;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UIFramework.Assigner.Annotations;
using PRIRORA.UtilsLib;

namespace PRIRORA.SB_16_12.ViewModels
{
	public class CompensatedLineGainValueViewModel : ContainerViewModel, ISelectableRealValue, INotifyPropertyChanged,
																		  IHasGainCompensation
	{
		public CompensatedLineGainValueViewModel(IHasCompensationSignalClipFlags signalClipFlags)
		{
			// The assertion runs before the flags are stored, so a null argument is caught here
			// and not left to surface later through SignalClipFlags.
			PriroraAssert.Assert(signalClipFlags != null);
			this.SignalClipFlags = signalClipFlags;
			AddChildren(this.SelectViewModel = new LedSwitchAssignerControlViewModel(),
						this.RealValueViewModel = new RealAssignerControlViewModel(),
						this.CompensationGainPoint = new RealAssignerControlViewModel(),
						this.CompensatingTrim = new LabelDisplayViewModel());
		}

		/// <summary>
		/// The second argument is null here, while the other controls are given an
		/// SB_16_12.CompensatedAnalogueInput key.
		/// </summary>
		[AssignableControl("Select", null)]
		public LedSwitchAssignerControlViewModel SelectViewModel { get; private set; }

		public RealAssignerControlViewModel SecondaryRealValueViewModel => this.CompensationGainPoint;

		[AssignableControl("LineGain", "SB_16_12.CompensatedAnalogueInput.LineGain")]
		public RealAssignerControlViewModel RealValueViewModel { get; private set; }

		public IHasCompensationSignalClipFlags SignalClipFlags { get; private set; }

		[AssignableControl("LineGainCompensationPoint", "SB_16_12.CompensatedAnalogueInput.LineGainCompensationPoint")]
		public RealAssignerControlViewModel CompensationGainPoint { get; private set; }

		[AssignableControl("LineGainCompensatingTrim", "SB_16_12.CompensatedAnalogueInput.LineGainCompensatingTrim")]
		public LabelDisplayViewModel CompensatingTrim { get; private set; }

		/// <summary>
		/// The flags reference is cleared only on explicit disposal. The finally block makes sure
		/// the base class still disposes the children even if that step throws.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			try
			{
				if (disposing)
				{
					this.SignalClipFlags = null;
				}
			}
			finally
			{
				base.Dispose(disposing);
			}
		}
	}
}
