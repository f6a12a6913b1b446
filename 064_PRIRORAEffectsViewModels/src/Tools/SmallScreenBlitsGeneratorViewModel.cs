using System.Collections.Generic;

using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.Effects.ViewModels.Tools
{
	/// <summary>
	/// View model for the BlitsGenerator on the small screen.
	/// </summary>
	public class SmallScreenBlitsGeneratorViewModel : BlitsGeneratorViewModel
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="SmallScreenBlitsGeneratorViewModel"/> class.
		/// </summary>
		public SmallScreenBlitsGeneratorViewModel()
		{
			// The small screen shows the align level as a separate value control and label rather
			// than one combined view model.
			this.AddChildren(
				this.AlignLevelReal = new RealAssignerControlViewModel(),
				this.AlignLevelLabel = new LabelDisplayViewModel()
			);

		}

		/// <summary>
		/// Gets the banner image path.
		/// </summary>
		public string BlitsGenImage
		{
			get { return @"Tools\BlitsGenerator\BlitsGenerator_57_Banner.png"; }
		}

		/// <summary>
		/// Gets the align level.
		/// </summary>
		public RealAssignerControlViewModel AlignLevelReal
		{ get; private set; }

		/// <summary>
		/// Gets the align level label.
		/// </summary>
		public LabelDisplayViewModel AlignLevelLabel
		{ get; private set; }

		/// <inheritdoc/>
		public override void LoadInScope(AssignerScope assignerScope)
		{
			// The base controls are built first, then the align level controls are added to the
			// same scope.
			base.LoadInScope(assignerScope);

			assignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>()
			{
				{this.AlignLevelReal, "AlignLevel.Real"},
				{this.AlignLevelLabel, "AlignLevel.Label"},
			});
		}
	}
}
