/*
 * Receives OSC messages whose first argument is a double and converts that value to a bool through
 * OptionsManager.MeterMaxOptionValue. It stores the result as CurrentBoolValue and raises
 * currentNames. SendValue and ReSendCurrentValue do nothing, so the class only listens.
 */
namespace AudioServer
{
    using System;
    using PRIRORA.NetworkTypes;
    using PRIRORA.OscControl;
    using PRIRORA.PriroraRugOsc.Core;

    internal class ToolboxProvider
        : ISendsAndReceivesOscMessages
    {
        public ToolboxProvider(DeviceParameterId deviceParameterId)
        {
            DeviceParameterId = deviceParameterId;
        }

        public DeviceParameterId DeviceParameterId { get; set; }

        bool currentBoolValue;

        public bool CurrentBoolValue {
            get { return currentBoolValue; }
            private set
            { currentBoolValue = value;
            }
        }

        public event EventHandler currentNames;

        public void SendValue(DeviceParameterId parameterId, object argument)
        {
        }

        public void ReSendCurrentValue()
        {
        }

        public void HandleOscMessage(OscMessage arguments)
        {
            if (arguments.Count > 0)
            {
                var argObject = arguments [0];

                // Only a boxed double is accepted; an int or float argument falls through to the
                // assertion, just as an empty message does.
                if (argObject is double)
                {
                    var value = (double)argObject;

                    ConnectResource(value);
                    return;
                }
            }

            // The type is read only when an argument exists, and "null" is reported for an empty
            // message.
            var type = arguments.Count > 0 ? arguments [0].GetType() : null;
            PRIRORA.UtilsLib.PriroraAssert.Fail(string.Format("{0}.{1} received invalid argument. OscAddress: {2}; argument count: {3}; arg type: {4}",
                "SpacemapTouchMonitor", "HandleOscMessage", arguments.Address, arguments.Count, type == null ? "null" : type.ToString()));
        }

        void ConnectResource(double value)
        {
            CurrentBoolValue = OptionsManager.MeterMaxOptionValue(value);
            // Raised after the store, so handlers read the new value.
            currentNames?.Invoke(this, EventArgs.Empty);
        }
    }
}
