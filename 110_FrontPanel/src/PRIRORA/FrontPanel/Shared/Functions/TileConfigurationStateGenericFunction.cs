/*
 * A tile configuration switch, off by default and never stored, that is blocked while tile test
 * mode is active. The constructor initialises the test mode singleton and assigns an event control
 * to the TileTestMode function at the given regularity and regular, so test mode changes arrive in
 * OnTestModeChanged. Any mode other than Off forces the switch off and marks input invalid; Off
 * makes input valid again. Value changes need no hardware action.
 */
using PRIRORA.AssignerLib;
using PRIRORA.ControlSurfaceInfo;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.FrontPanel.Shared.Functions
{
    public class TileConfigurationStateGenericFunction : BoolGenericFunction
    {
        #region Construction and Destruction
        public TileConfigurationStateGenericFunction(string name, AssignerRegularity regularity, int regular, int index)
            : base(BoolValueEventArgs.False)
        {
            SetFunctions(
                new SwitchGenericAssignerFunction(
                    name,
                    regularity,
                    regular,
                    index,
                    new[] { "TCnf", "TileConf", "Tile Configuration" },
                    this),
                new NoGenericStorage(this),
                new NoGenericGrouping(this));

            Singleton<TileTestMode>.Instance.Init();
            var onTestModeChangedEvent = new EventAssignerControl("TileConfigStateTestModeCtrl", AssignerRegularity.PerConsole, 0, 0);
            onTestModeChangedEvent.DisplayChanged += OnTestModeChanged;
            Assigner.TheAssigner.AssignByName(onTestModeChangedEvent, "TileTestMode", regularity, regular, 0, AssignerFunctionLocation.Here);
        }
        #endregion
        
        #region Private Methods
        private void OnTestModeChanged(object sender, ValueEventArgs e)
        {
            var testMode = e as EnumValueEventArgs<TileTestModeType>;
            if (testMode == null)
            {
                // Values of any other type are ignored and leave validity as it is.
                return;
            }

            if (testMode.EnumValue != TileTestModeType.Off)
            {
                // The value is cleared before input is refused, so a switch left on when test mode
                // starts ends up off.
                SetValue(BoolValueEventArgs.False, false, FunctionNewValueOrigin.Unknown);
                GenericAssignerFunction.SetInputValidity(InputValidity.InputInvalid, true);
            }
            else
            {
                GenericAssignerFunction.SetInputValidity(InputValidity.InputValid, true);
            }
        }
        #endregion

        #region Overrides of GenericAssignerFunction
        protected override void UpdateHardware()
        {
        }
        #endregion
    }
}
