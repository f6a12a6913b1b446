/*
 * Wraps one LED switch, Solo, together with optional banner and diagram image names and a source
 * view, and exposes these last three read-only. Only Solo is registered with an assigner scope.
 */
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.NetworkTypes;

namespace PRIRORA.Effects.ViewModels.Tools
{
	public class SummerViewModel : ContainerViewModel, ILoadsInAssignerScope
	{
		private readonly string bannerImageName;
		private readonly string diagramImageName;
		private readonly EffectsViewSourceViewModel sourceView;

		public SummerViewModel(string bannerImageName = "", string diagramImageName = "", EffectsViewSourceViewModel sourceView = null)
		{
			this.sourceView = sourceView;

			this.bannerImageName = bannerImageName;
			this.diagramImageName = diagramImageName;

			AddChildren(new UIFramework.ViewModel[]
			{
				Solo = new LedSwitchAssignerControlViewModel()
			});
		}

		/// <summary>
		/// A call with no arguments binds to this constructor rather than the optional-parameter
		/// one, because C# prefers the overload that omits no optional arguments. Both constructors
		/// end with empty image names and a null source view.
		/// </summary>
		public SummerViewModel() : this("", "", null)
		{
		}

		public EffectsRackType EffectType => EffectsRackType.Summer;

		public string BannerImageName => bannerImageName;

		public string DiagramImageName => diagramImageName;

		private LedSwitchAssignerControlViewModel solo;
		public LedSwitchAssignerControlViewModel Solo
		{
			get { return solo; }
			private set { solo = value; }
		}

		public EffectsViewSourceViewModel SourceView => sourceView;

		public void LoadInScope(AssignerScope assignerScope)
		{
			assignerScope.BuildAssignerControl(Solo, "Solo");
		}
	}
}
