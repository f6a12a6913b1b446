using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.ViewModel.Delay;

namespace PRIRORA.ViewModel.Effects.Delay.BasicDelay {
    /// <summary>
    /// Wraps a single DelayViewModel and records which effects rack type it is shown for.
    /// </summary>
    public class BasicDelayViewModel : ContainerViewModel, ILoadsInAssignerScope {
        public BasicDelayViewModel(EffectsRackType effectType) {
            this.EffectType = effectType;
            // This delay is the only child, and it is loaded into the scope through
            // LoadAllScopedChildren.
            this.AddChildren(this.Delay = new DelayViewModel()
            );
        }

        #region Implementation of ILoadsInAssignerScope

        /// <summary>
        /// Adds the children of this view model to the given assigner scope, i.e.
        /// those requiring support for assigning and naming.   Also adds an items-to-view
        /// control name and a short description to each child added
        /// to the scope.
        /// </summary>
        /// <param name="assignerScope">The assigner scope in which to load the view-model.</param>
        public void LoadInScope(AssignerScope assignerScope) {
            // No names are added at this level; the inner delay names its own controls.
            this.LoadAllScopedChildren(assignerScope);
        }

        /// <summary>
        /// Gets the delay.
        /// </summary>
        public DelayViewModel Delay { get; private set; }

        private EffectsRackType effectsRackType;

        /// <summary>
        /// Gets/ sets the delay's effect type.
        /// </summary>
        public EffectsRackType EffectType
        {
            get { return this.effectsRackType; }
            set
            {
                // PropertyChanged is raised only when the value really changes, so setting the
                // same type again does not update bindings.
                if (this.effectsRackType != value)
                {
                    this.effectsRackType = value;
                    this.OnPropertyChanged("EffectType");
                }
            }
        }

        #endregion
    }
}
