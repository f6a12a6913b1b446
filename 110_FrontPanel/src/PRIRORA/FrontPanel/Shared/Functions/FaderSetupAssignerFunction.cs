/*
 * Provides a fader setup switch that passes all input straight to an inner control. LED feedback
 * from that control drives a setup-active state. When that state changes, it raises
 * FaderSetupModeChanged with the setup name, plus a DeAssign callback while setup is active. It
 * then flashes the LED and makes output valid, or makes output invalid when setup ends. DeAssign
 * sends a press through the inner control and makes output invalid.
 */
using System;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.FrontPanel.Shared.Functions
{
    public class FaderSetupAssignerFunction : AssignerFunction
    {
        /// <summary>
        /// A public delegate field rather than an event. Subscribers get a SetupModeEventArgs on
        /// each change of setup state.
        /// </summary>
        public EventHandler<SetupModeEventArgs> FaderSetupModeChanged;

        private readonly OnCallPressControl clickControl;

        /// <summary>
        /// Last setup state seen. It starts false, so the first report of an On LED raises the
        /// change.
        /// </summary>
        private bool lastData;

        private readonly string rootCaption;

        public FaderSetupAssignerFunction(string name, AssignerRegularity regularity, int regular, int index, string functionName)
            : base(name, regularity, regular, index, DisplayAs.DisplayAsSwitch,LedValueEventArgs.Off)
        {
            clickControl = new OnCallPressControl(this, name + ".OnCallPress", regularity, regular, index);

            rootCaption = functionName;
        }

        public void DeAssign()
        {
            clickControl.Send(SwitchValueEventArgs.Press);
            SetOutputValidity(OutputValidity.OutputInvalid);
        }

        private bool SetupActive
        {
            set
            {
                // Repeated reports of the same state do nothing, so the event and the validity
                // changes happen only on a real change.
                if (lastData != value)
                {
                    lastData = value;
                    RaiseFaderSetupModeChanged(lastData);

                    if (value)
                    {
                        SendToDisplays(LedValueEventArgs.Flash);
                        SetOutputValidity(OutputValidity.OutputValid);
                    }
                    else
                    {
                        SetOutputValidity(OutputValidity.OutputInvalid);
                    }
                }
            }
        }
        protected override void Input(ValueEventArgs e)
        {
            clickControl.Send(e);
        }

        private void RaiseFaderSetupModeChanged(bool setupState)
        {
            // Copies the handler to a local so it cannot become null between the check and the
            // call.
            var handler = FaderSetupModeChanged;
            if (handler != null)
            {
                // DeassignAction is set only while setup is active. When setup ends, subscribers
                // receive null.
                var msg = new SetupModeEventArgs
                {
                    SetupState =  setupState,
                    SetupFunctionName = rootCaption,
                    LedSelectOnArgs = LedValueEventArgs.Flash,
                    DeassignAction = setupState?DeAssign:(Action)null
                };

                handler.Invoke(this, msg);
            }
        }
        
        public class SetupModeEventArgs : EventArgs
        {
            private bool setupState;

            private string setupFunctionName;

            private LedValueEventArgs ledSelectOnArgs;

            private Action deassignAction;

            public bool SetupState { get { return setupState; } set { setupState = value; } }
            public string SetupFunctionName { get { return setupFunctionName; } set { setupFunctionName = value; } }
            public LedValueEventArgs LedSelectOnArgs { get { return ledSelectOnArgs; } set { ledSelectOnArgs = value; } }
            public Action DeassignAction { get { return deassignAction; } set { deassignAction = value; } }
        }

        /// <summary>
        /// Inner control that carries this function's input to whatever the assigner connects it
        /// to. It turns the LED values sent back into the setup state.
        /// </summary>
        private class OnCallPressControl : AssignerControl
        {
            private readonly FaderSetupAssignerFunction assignerFunction;

            public OnCallPressControl(FaderSetupAssignerFunction faderSetup, string name, AssignerRegularity regularity, int regular, int index) : 
                base(name, regularity, regular, index)
            {
                assignerFunction = faderSetup;
            }

            public override void Prepare(PrepareEventArgs e)
            {
            }

            public override void Display(ValueEventArgs e)
            {
                var ledEventArgs = e as LedValueEventArgs;
                if (ledEventArgs != null)
                {
                    // Only an On status counts as active. Any other LED status ends the setup
                    // state.
                    assignerFunction.SetupActive = ledEventArgs.LedStatus == LedStatus.On;
                }
            }
        }
    }
}
