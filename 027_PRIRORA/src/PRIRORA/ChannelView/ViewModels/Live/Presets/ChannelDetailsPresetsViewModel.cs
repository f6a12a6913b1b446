/*
 * Groups the path presets and effects presets as children. In Load, it binds both inside one
 * disposable per-console scope, with the path presets at the scope root and the effects presets
 * under the DetailsWindow. extension.
 */
using PRIRORA.Effects.ViewModels.Common;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.ViewModel.Presets;

namespace PRIRORA.ChannelView.ViewModels.Live.Presets
{
	public class ChannelDetailsPresetsViewModel : ContainerViewModel
	{
		private PathPresetsViewModel pathPresets;
		private EffectsPresetsViewModel effectsPresets;

		public ChannelDetailsPresetsViewModel()
		{
			AddChildren(
				PathPresets = new PathPresetsViewModel(),
				EffectsPresets = new EffectsPresetsViewModel()
			);
		}

		public PathPresetsViewModel PathPresets
		{
			get => pathPresets;
			private set => pathPresets = value;
		}

		public EffectsPresetsViewModel EffectsPresets
		{
			get => effectsPresets;
			private set => effectsPresets = value;
		}

		public override void Load()
		{
			using (AssignerScope scope = new AssignerScope { Regularity = AssignerRegularity.PerConsole })
			{
				PathPresets.LoadInScope(scope);
				// Only the effects presets get the DetailsWindow. extension, so the two children's
				// names differ by that prefix.
				EffectsPresets.LoadInScope(scope.Extend("DetailsWindow."));
			}
		}
	}
}
