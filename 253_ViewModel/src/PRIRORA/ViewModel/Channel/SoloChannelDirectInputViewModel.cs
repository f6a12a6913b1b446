/*
 * View model for a solo channel's direct-input section: four single LED switches plus six numbered
 * external inputs, each with a select switch and a green string-list LED. The constructor creates
 * all of these controls and adds them as children. LoadInScope builds the four single switches
 * under fixed names in the caller's scope, then builds each external pair in a child scope whose
 * Index is the input number.
 */
using PRIRORA.NetworkTypes;
using System.Collections.Generic;
using PRIRORA.UIFramework.Assigner;




namespace PRIRORA.ViewModel.Channel
{
    public sealed class SoloChannelDirectInputViewModel : ContainerViewModel, ILoadsInAssignerScope
    {
        public SoloChannelDirectInputViewModel()
        {
            AddChildren(new UIFramework.ViewModel[] {
                ExternalInput = new LedSwitchAssignerControlViewModel(),
                DefaultInput = new LedSwitchAssignerControlViewModel(),
                SumDirectInput = new LedSwitchAssignerControlViewModel(),
                _DirectInputAlwaysActive = new LedSwitchAssignerControlViewModel()
            });

            // Both dictionaries are keyed 1 to 6 to match the loop in LoadInScope; a key missing
            // there would make the indexer throw KeyNotFoundException.
            ExternalSelectInputs = new Dictionary<int, LedSwitchAssignerControlViewModel>();
            ExternalInputsRouted = new Dictionary<int, StringListAsLedAssignerControlViewModel>();
            
            for (int i = 1; i <= 6; ++i)
            {
                ExternalSelectInputs.Add(i, new LedSwitchAssignerControlViewModel());
                ExternalInputsRouted.Add(i, new StringListAsLedAssignerControlViewModel(LedColourType.Green));
            }

            AddChildren(ExternalSelectInputs.Values);
            AddChildren(ExternalInputsRouted.Values);
        }

        private LedSwitchAssignerControlViewModel _ExternalInput;
        private LedSwitchAssignerControlViewModel _DefaultInput;
        private LedSwitchAssignerControlViewModel _SumDirectInput;
        /// <summary>
        /// This field is readonly and assigned directly inside the constructor's child list, so it
        /// has no setter, unlike the other switches.
        /// </summary>
        private readonly LedSwitchAssignerControlViewModel _DirectInputAlwaysActive;
        private Dictionary<int, LedSwitchAssignerControlViewModel> _ExternalInputSelect;
        private Dictionary<int, StringListAsLedAssignerControlViewModel> _ExternalInputsRouted;

        public LedSwitchAssignerControlViewModel ExternalInput { get => _ExternalInput; private set => _ExternalInput = value; }
        public LedSwitchAssignerControlViewModel DefaultInput { get => _DefaultInput; private set => _DefaultInput = value; }
        public LedSwitchAssignerControlViewModel SumDirectInput { get => _SumDirectInput; private set => _SumDirectInput = value; }
        public LedSwitchAssignerControlViewModel DirectInputAlwaysActive => _DirectInputAlwaysActive;
        public Dictionary<int, LedSwitchAssignerControlViewModel> ExternalSelectInputs { get => _ExternalInputSelect; private set => _ExternalInputSelect = value; }
        public Dictionary<int, StringListAsLedAssignerControlViewModel> ExternalInputsRouted { get => _ExternalInputsRouted; private set => _ExternalInputsRouted = value; }


		public void LoadInScope(AssignerScope assignerScope)
		{
            assignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>()
            {
                {ExternalInput,"ExternalInput" },
                {DefaultInput,"DefaultInput" }, 
                {SumDirectInput,"SumDirectInput" }, 
                {DirectInputAlwaysActive,"DirectInputAlwaysActive" }
            });

            for (int j = 1; j <= 6; j++)
            {
                // All six pairs share the names "ExternalSelectInput" and "ExternalInputRouted",
                // and only the Index of the new scope, 1 to 6, tells them apart. Each scope is
                // disposed once its pair has been built.
                using (var subassignerScope = new AssignerScope(assignerScope) { Index = j })
                {
                    ExternalSelectInputs[j].BuildAssignerControl(subassignerScope, "ExternalSelectInput");
                    ExternalInputsRouted[j].BuildAssignerControl(subassignerScope, "ExternalInputRouted");
                }
            }
		}
    }
}
