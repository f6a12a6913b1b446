/*
 * Defines the view model for a classic flanger effect. The constructor creates four real-valued
 * controls and two LED switches and registers them as children. LoadInScope passes all six, with
 * their names, to the caller's assigner scope.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;
using System.Collections.Generic;

namespace PRIRORA.ViewModel.Effects.Modulation
{
    public class FlangerClassicViewModel : ContainerViewModel, ILoadsInAssignerScope
    {
        public FlangerClassicViewModel()
        {
            // CurveSine and CurveTriangle are separate switches, and nothing in this class makes
            // them exclusive of each other.
            AddChildren(
                Mix = new SelectableRealAssignerControlData(),
                ModRate = new SelectableRealAssignerControlData(),
                ModDepth = new SelectableRealAssignerControlData(),
                Feedback = new SelectableRealAssignerControlData(),
                CurveSine = new LedSwitchAssignerControlViewModel(),
                CurveTriangle = new LedSwitchAssignerControlViewModel());
        }

        public EffectsRackType EffectType
        {
            get
            {
                // Returns the same constant on every call, which identifies this view model as the
                // classic flanger.
                return EffectsRackType.FlangerClassic;
            }
        }

        public SelectableRealAssignerControlData Mix { get; private set; }

        public SelectableRealAssignerControlData ModRate { get; private set; }

        public SelectableRealAssignerControlData ModDepth { get; private set; }

        public SelectableRealAssignerControlData Feedback { get; private set; }

        public LedSwitchAssignerControlViewModel CurveSine { get; private set; }

        public LedSwitchAssignerControlViewModel CurveTriangle { get; private set; }

        public void LoadInScope(AssignerScope assignerScope)
        {
            // All six names equal their property names, the two curve switches included. A
            // duplicate key would throw in the initializer before BuildAssignerControls is called.
            assignerScope.BuildAssignerControls(
                new Dictionary<IBuildsAssignerControl, string>
                {
                    { Mix, "Mix" },
                    { ModRate, "ModRate" },
                    { ModDepth, "ModDepth" },
                    { Feedback, "Feedback" },
                    { CurveSine, "CurveSine" },
                    { CurveTriangle, "CurveTriangle" },
                });
        }
    }
}
