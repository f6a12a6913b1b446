using System;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.Effects.ViewModels.Common
{
	/// <summary>
	/// The details window's effects presets: the effects rack slot (its regular) a preset is stored from and recalled to.
	/// Written from its callers, 027's details window presets and inserts (which point it at the selected insert's slot).
	/// </summary>
	public class EffectsPresetsViewModel : ContainerViewModel, ILoadsInAssignerScope
	{
		private int effectSlotRegular;

		/// <summary>
		/// Raised when the presets browser's close button is clicked: the views that place the browser go back to their own content.
		/// </summary>
		public event EventHandler CloseButtonClicked;

		public int EffectSlotRegular
		{
			get { return effectSlotRegular; }
		}

		/// <summary>
		/// The effects rack slot the presets now act on.
		/// </summary>
		public void SetEffectSlotRegular(int regular)
		{
			if (effectSlotRegular == regular)
				return;
			effectSlotRegular = regular;
			OnPropertyChanged("EffectSlotRegular");
		}

		/// <summary>
		/// Closes the presets browser (its close button).
		/// </summary>
		public void Close()
		{
			CloseButtonClicked?.Invoke(this, EventArgs.Empty);
		}

		public void LoadInScope(AssignerScope assignerScope)
		{
			LoadAllScopedChildren(assignerScope);
		}
	}
}
