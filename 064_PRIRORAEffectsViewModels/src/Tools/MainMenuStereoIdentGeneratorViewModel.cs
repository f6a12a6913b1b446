/*
 * Extends the stereo ident generator view model with one extra control, LineUpLevel. The
 * constructor creates it, and LoadInScope binds it after the base bindings, using one key for its
 * numeric value and one for its text.
 */
namespace PRIRORA.Effects.ViewModels.Tools
{
    using PRIRORA.NetworkTypes;
    using PRIRORA.UIFramework;
    using PRIRORA.UIFramework.Assigner;


    public class MainMenuStereoIdentGeneratorViewModel : StereoIdentGeneratorViewModel
    {
        public MainMenuStereoIdentGeneratorViewModel()
        {
            AddChildren(LineUpLevel = new DisplayStringAndRealValueViewModel());
        }

        public EffectsRackType EffectType
        {
            get { return EffectsRackType.StereoIdentGenerator; }
        }

        public DisplayStringAndRealValueViewModel LineUpLevel { get; private set; }

        public override void LoadInScope(AssignerScope assignerScope)
        {
            base.LoadInScope(assignerScope);

            LineUpLevel.LoadInScope(assignerScope, "AlignLevel.Value", "AlignLevel.String");
        }
    }
}
