using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.Effects.ViewModels.Tools
{
	/// <summary>
	/// View model for the BlitsGenerator in the main menu.
	/// </summary>
	public class MainMenuBlitsGeneratorViewModel : BlitsGeneratorViewModel
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="MainMenuBlitsGeneratorViewModel"/> class.
		/// </summary>
		public MainMenuBlitsGeneratorViewModel()
		{
			// Adds the align level child after the base constructor has added the shared controls.
			this.AddChildren(
				this.AlignLevel = new DisplayStringAndRealValueViewModel()
			);

		}

		/// <summary>
		/// Gets the effect type.
		/// </summary>
		public EffectsRackType EffectType
		{
			// This type always reports the one-mic test signal generator, whatever the owner does
			// with it.
			get { return EffectsRackType.BlitsGenerator; }
		}

		/// <summary>
		/// Gets the align level.
		/// </summary>
		public DisplayStringAndRealValueViewModel AlignLevel
		{get;	private set;}

		/// <inheritdoc/>
		public override void LoadInScope(AssignerScope assignerScope)
		{
			base.LoadInScope(assignerScope);

			// The align level binds by two names, one for the value and one for its display
			// string.
			this.AlignLevel.LoadInScope(assignerScope,
				"AlignLevel.Value",
				"AlignLevel.String");
		}
	}
}
