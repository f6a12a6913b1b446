/*
 * Holds the display state for the effect placed in an insert: the chosen effect's settings, an
 * on/off LED and a LED for whether DSP is deallocated. The three children are created and
 * registered in the constructor. LoadInScope binds them by fixed names within whatever scope the
 * caller passes, so the caller decides the prefix; InsertPointViewModel passes its "FXImage."
 * scope.
 */
using System.Collections.Generic;
using PRIRORA.ViewModel.Effects;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.ViewModel.Channel
{
    public class InsertedEffectViewModel : ContainerViewModel, ILoadsInAssignerScope
    {
        private FxDisplayViewModel effectSettings;
        private LedAssignerControlViewModel onStatus;
        private LedAssignerControlViewModel dspDeallocatedStatus;

        public InsertedEffectViewModel()
        {
            AddChildren(
                EffectSettings = new FxDisplayViewModel(),
                OnStatus = new LedAssignerControlViewModel(),
                DspDeallocatedStatus = new LedAssignerControlViewModel());
        }

        public FxDisplayViewModel EffectSettings
        {
            get { return effectSettings; }
            private set { effectSettings = value; }
        }

        public LedAssignerControlViewModel OnStatus
        {
            get { return onStatus; }
            private set { onStatus = value; }
        }

        public LedAssignerControlViewModel DspDeallocatedStatus
        {
            get { return dspDeallocatedStatus; }
            private set { dspDeallocatedStatus = value; }
        }

        /// <summary>
        /// Binds directly in the given scope without extending it, so two inserts only get separate
        /// controls if they are handed different scopes.
        /// </summary>
        public void LoadInScope(AssignerScope assignerScope)
        {
            assignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
                                                    {
                                                        {EffectSettings, "SelectedFX" },
                                                        {OnStatus, "FxOnOff" },
                                                        {DspDeallocatedStatus, "DSPDeallocated" },
                                                    });
        }
    }
}
