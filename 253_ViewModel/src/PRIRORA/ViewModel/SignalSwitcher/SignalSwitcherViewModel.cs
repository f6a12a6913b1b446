/*
 * Builds the view model for one numbered signal switcher: a detector selector, two LED switches,
 * route lists for input A, input B and the output, two route name controls and a leg count
 * display. The input B switch decides which input route list is selected and whose route names the
 * output list shows. LoadInScope binds the children under a scope extended by the switcher number.
 */
using PRIRORA.UIFramework.Assigner;


namespace PRIRORA.ViewModel.SignalSwitcher
{
    public class SignalSwitcherViewModel : ContainerViewModel, ILoadsInAssignerScope
    {
        /// <summary>
        /// The constructor's regular number, used both as the assigner scope prefix and in the
        /// display name.
        /// </summary>
        private readonly int _assignerOffset;
        private readonly string _name;
        private readonly SignalSwitcherDetectorSelectViewModel _detectorSelect;
        private readonly LedSwitchAssignerControlViewModel _inputBSelect;
        private readonly LedSwitchAssignerControlViewModel _enableBidirectionalSwitching;
        private readonly SignalSwitcherRoutesViewModel _inputARoutes;
        private readonly SignalSwitcherRoutesViewModel _inputBRoutes;
        private readonly SignalSwitcherRoutesViewModel _outputRoutes;
        private readonly RouteNamesAssignerControlViewModel _inputARouteNames;
        private readonly RouteNamesAssignerControlViewModel _inputBRouteNames;
        private readonly ValueDisplayStringViewModel _numLegs;


        public SignalSwitcherViewModel(int regular)
        {
            _assignerOffset = regular;

            _name = "SIGNAL SWITCHER " + regular;

            // AddChildren registers every child, and the field assignments inside the call keep
            // references for the properties below.
            AddChildren
            (
                _detectorSelect = new SignalSwitcherDetectorSelectViewModel(),
                _inputBSelect = new LedSwitchAssignerControlViewModel(),
                _enableBidirectionalSwitching = new LedSwitchAssignerControlViewModel(),
                _inputARoutes = new SignalSwitcherRoutesViewModel("Input A"),
                _inputBRoutes = new SignalSwitcherRoutesViewModel("Input B"),
                _outputRoutes = new SignalSwitcherRoutesViewModel("Output"),
                _inputARouteNames = new RouteNamesAssignerControlViewModel(),
                _inputBRouteNames = new RouteNamesAssignerControlViewModel(),
                _numLegs = new ValueDisplayStringViewModel()
            );

            // Each input route list shows its own name control; the output list's names are set by
            // ResolveNetworkAndAddCommand.
            _inputARoutes.RouteNames = InputARouteNames;
            _inputBRoutes.RouteNames = InputBRouteNames;

            _outputRoutes.IsSelected = true;

            // Subscribing and then calling once makes the selection correct from construction, not
            // just after the first LED change.
            _inputBSelect.BoolLedStateChanged += ResolveNetworkAndAddCommand;
            ResolveNetworkAndAddCommand();
        }


        public string Name => _name;

        public SignalSwitcherDetectorSelectViewModel DetectorSelect => _detectorSelect;

        public LedSwitchAssignerControlViewModel InputBSelect => _inputBSelect;

        public LedSwitchAssignerControlViewModel EnableBidirectionalSwitching => _enableBidirectionalSwitching;

        public SignalSwitcherRoutesViewModel InputARoutes => _inputARoutes;

        public SignalSwitcherRoutesViewModel InputBRoutes => _inputBRoutes;

        public SignalSwitcherRoutesViewModel OutputRoutes => _outputRoutes;

        public RouteNamesAssignerControlViewModel InputARouteNames => _inputARouteNames;

        public RouteNamesAssignerControlViewModel InputBRouteNames => _inputBRouteNames;

        public ValueDisplayStringViewModel NumLegs => _numLegs;


        /// <summary>
        /// The defaulted parameters let the method serve both as the event handler and as a plain
        /// call with no arguments.
        /// </summary>
        private void ResolveNetworkAndAddCommand(object __ = null, System.EventArgs ___ = null)
        {
            var inputBSelected = InputBSelect.BoolLedState;

            // Exactly one input route list is selected; for example, with input B off, input A is
            // selected and the output list shows input A's names.
            InputARoutes.IsSelected = !inputBSelected;
            InputBRoutes.IsSelected = inputBSelected;
            OutputRoutes.RouteNames = inputBSelected ? InputBRouteNames : InputARouteNames;

        }


        public void LoadInScope(AssignerScope assignerScope)
        {
            // For regular 2 the extended scope adds "2."; children are loaded before the named
            // controls are built.
            var offsetAssignerScope = assignerScope.Extend(_assignerOffset + ".");

            LoadAllScopedChildren(offsetAssignerScope);

            // Only the five controls listed are built here, each under the name given.
            offsetAssignerScope.BuildAssignerControls
            (
                new System.Collections.Generic.Dictionary<IBuildsAssignerControl, string>
                {
                    {InputBSelect, "InputBSelect" },
                    {EnableBidirectionalSwitching, "EnableBidirectionalSwitching" },
                    {InputARouteNames, "InputARouteNames" },
                    {InputBRouteNames, "InputBRouteNames" },
                    {NumLegs, "NumLegs" }
                }
            );
        }
    }
}
