/*
 * Represents a selectable mic-gain value with gain compensation for an analogue input. It has the
 * same structure as the line-gain view model, but its assignment keys use MicGain names. It keeps
 * the signal clip flags source passed to the constructor and registers four children in order:
 * select switch, gain value, compensation point and trim label. SecondaryRealValueViewModel
 * returns the CompensationGainPoint instance, so anything bound to either name sees the same
 * control.
 */
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using PRIRORA.TempestDante.IODevice.ViewModels;
using PRIRORA.TempestDante.IODevice.ViewModels.Interfaces;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UIFramework.Assigner.Annotations;
using PRIRORA.UtilsLib;

namespace PRIRORA.SB_16_12.ViewModels
{
	public class CompensatedMicGainValueViewModel : ContainerViewModel, ISelectableRealValue, INotifyPropertyChanged,
																		 IHasGainCompensation
	{
		public CompensatedMicGainValueViewModel(IHasCompensationSignalClipFlags signalClipFlags)
		{
			// A null flags source fails this assertion before anything is stored or any child is
			// created.
			PriroraAssert.Assert(signalClipFlags != null);
			this.SignalClipFlags = signalClipFlags;
			AddChildren(this.SelectViewModel = new LedSwitchAssignerControlViewModel(),
						this.RealValueViewModel = new RealAssignerControlViewModel(),
						this.CompensationGainPoint = new RealAssignerControlViewModel(),
						this.CompensatingTrim = new LabelDisplayViewModel());
		}

		/// <summary>
		/// The select switch is the only control here with a null second key.
		/// </summary>
		[AssignableControl("Select", null)]
		public LedSwitchAssignerControlViewModel SelectViewModel { get; private set; }

		public RealAssignerControlViewModel SecondaryRealValueViewModel => this.CompensationGainPoint;

		[AssignableControl("MicGain", "SB_16_12.CompensatedAnalogueInput.MicGain")]
		public RealAssignerControlViewModel RealValueViewModel { get; private set; }

		public IHasCompensationSignalClipFlags SignalClipFlags { get; private set; }

		[AssignableControl("MicGainCompensationPoint", "SB_16_12.CompensatedAnalogueInput.MicGainCompensationPoint")]
		public RealAssignerControlViewModel CompensationGainPoint { get; private set; }

		[AssignableControl("MicGainCompensatingTrim", "SB_16_12.CompensatedAnalogueInput.MicGainCompensatingTrim")]
		public LabelDisplayViewModel CompensatingTrim { get; private set; }

		/// <summary>
		/// The stored flags are released only when disposing is true, and base.Dispose runs in
		/// every case because it sits in the finally block.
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
