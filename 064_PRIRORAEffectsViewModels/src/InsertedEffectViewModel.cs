using System.Collections.Generic;

using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.Effects.ViewModels
{
    /// <summary>
    /// View model representing an Effect inserted into a slot of an Effects Rack
    /// </summary>
    public class InsertedEffectViewModel : ContainerViewModel, ILoadsInAssignerScope
    {

        #region backing fields
        private FxDisplayViewModel fxName;
        private LedAssignerControlViewModel fxOn;
        private LedAssignerControlViewModel dspDeallocated;
        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="InsertedEffectViewModel"/> class.
        /// </summary>
        public InsertedEffectViewModel()
        {         
            AddChildren(
                EffectSettings = new FxDisplayViewModel(),
                OnStatus = new LedAssignerControlViewModel(), 
                DspDeallocatedStatus = new LedAssignerControlViewModel());
        }

        #region public properties

        /// <summary>
        /// The Effect Settings
        /// </summary>
        public FxDisplayViewModel EffectSettings
        {
            get
            {
                return fxName;
            }
            private set
            {
                fxName = value;
            }
        }

        /// <summary>
        /// The on Status of the inserted effect
        /// </summary>
        public LedAssignerControlViewModel OnStatus
        {
            get
            {
                return fxOn;
            }
            private set
            {
                fxOn = value;
            }
        }

        /// <summary>
        /// The Dsp deallocated Status of the inserted effect
        /// </summary>
        public LedAssignerControlViewModel DspDeallocatedStatus
        {
            get
            {
                return dspDeallocated;
            }
            private set
            {
                dspDeallocated = value;
            }
        }

        #endregion

        #region ILoadsInAssignerScope members

        /// <summary>
        /// Loads in scope.
        /// </summary>
        /// <param name="assignerScope">The assigner scope.</param>
        public void LoadInScope(AssignerScope assignerScope)
        {
            assignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
            {
                { EffectSettings, "SelectedFX"},
                { OnStatus, "FxOnOff" },
                { DspDeallocatedStatus, "DSPDeallocated" }
            });
        }

        #endregion

    }
}
