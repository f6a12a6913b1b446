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

		public void LoadInScope(AssignerScope assignerScope)
		{
			LoadAllScopedChildren(assignerScope);
		}
	}
}
