/*
 * A switch-type assigner function for OSC whose behaviour depends on ParameterType. Integer
 * parameters use the base switch action, toggle switches turn raw switch events into true or
 * false, and every other case is flagged to be ignored.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.OSC;
using PRIRORA.UtilsLib;

namespace PRIRORA.AudioServer.OscControl
{
    public class OscSwitchGenericAssignerFunction : SwitchGenericAssignerFunction
    {
        private ParameterType userDataHandle;
        #region Constructor
        public OscSwitchGenericAssignerFunction(FunctionId functionId, string[] legends, GenericFunction genFunc) : base(functionId, legends, genFunc)
        {

        }
        #endregion
        #region Members
        /// <summary>
        /// Only ToggleSwitch and IntegerParameter are stored. Any other value stores None and fails
        /// an assertion, after which AssignerAction ignores all input.
        /// </summary>
        public ParameterType ParameterType
        {
            get { return userDataHandle; }
            set
            {
                if ((value == ParameterType.ToggleSwitch) || (value == ParameterType.IntegerParameter))
                {
                    userDataHandle = value;
                }
                else
                {
                    userDataHandle = ParameterType.None;
                    PriroraAssert.Fail("Invalid ParameterType: " + value.ToString());
                }
            }
        }
        #endregion
        #region AssignerFunction Overrides
        public override ValueEventArgs AssignerAction(ValueEventArgs currentDisplayValue,
                                                      ValueEventArgs currentUngroupedValue,
                                                      ValueEventArgs linkedRawInputVal,
                                                      out bool ignoreAction)
        {
            if (ParameterType == ParameterType.IntegerParameter)
            {
                return base.AssignerAction(currentDisplayValue, currentUngroupedValue, linkedRawInputVal, out ignoreAction);
            }

            ignoreAction = false;

            // Off and Press yield True, while On and Release yield False.
            if (ParameterType == ParameterType.ToggleSwitch)
            {
                if (linkedRawInputVal is SwitchValueEventArgs switchValueArgs)
                {
                    switch (switchValueArgs.SwitchValue)
                    {
                        case SwitchEventType.Off:
                        case SwitchEventType.Press:
                            return BoolValueEventArgs.True;
                        case SwitchEventType.On:
                        case SwitchEventType.Release:
                            return BoolValueEventArgs.False;
                    }
                }
            }

            // Reached for a ParameterType of None, for input that is not SwitchValueEventArgs, and
            // for any other switch value.
            ignoreAction = true;
            return BoolValueEventArgs.False;
        }
        #endregion
    }

}
