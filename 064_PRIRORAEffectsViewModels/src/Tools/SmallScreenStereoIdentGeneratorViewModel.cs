/*
 * Extends the stereo ident generator view model for small screens. The constructor adds a numeric
 * align-level control and a label. LoadInScope runs the base bindings first and then binds these
 * two controls by their own keys. StereoIdentImage gives the view a fixed relative image path.
 */
namespace PRIRORA.Effects.ViewModels.Tools
{
    using System.Collections.Generic;
    using PRIRORA.UIFramework;
    using PRIRORA.UIFramework.Assigner;


    public class SmallScreenStereoIdentGeneratorViewModel : StereoIdentGeneratorViewModel
    {
        public SmallScreenStereoIdentGeneratorViewModel()
        {
            AddChildren(AlignLevelReal = new RealAssignerControlViewModel(),
                        AlignLevelLabel = new LabelDisplayViewModel());
        }

        public string StereoIdentImage
        {
            get { return @"Tools\StereoIdentGenerator\StereoIdentGenerator_57_Banner.png"; }
        }

        public RealAssignerControlViewModel AlignLevelReal { get; private set; }

        public LabelDisplayViewModel AlignLevelLabel { get; private set; }

        public override void LoadInScope(AssignerScope assignerScope)
        {
            base.LoadInScope(assignerScope);

            assignerScope.BuildAssignerControls(
                new Dictionary<IBuildsAssignerControl, string> { { AlignLevelReal, "AlignLevel.Real" }, { AlignLevelLabel, "AlignLevel.Label" } });
        }
    }
}
