using PRIRORA.AudioServer.OscControl;
using PRIRORA.NetworkTypes;
using PRIRORA.OscControl;
using PRIRORA.PriroraRugOsc.Core;
using PRIRORA.UtilsLib;
using PRIRORA.Severity;
using System;
using System.Diagnostics;
using PRIRORA.GenericFunctionLib;

namespace AudioServer
{
    /// <summary>
    /// A simple switch OscFunction implemented by a BoolGenericFunction that can be stored in a snapshot.
    /// </summary>
    internal class SymbolProvider : BoolGenericFunction, ISendsAndReceivesOscMessages
    {
        private readonly DockingPaneDesigner table;
        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("OscPathSwitchFunction");
        private static readonly BoolValueEventArgs defaultValue = BoolValueEventArgs.False;
        private DeviceParameterId deviceParameterId;

        /// <summary>
        /// The<see cref="DeviceParameterId"/> to use when sending values for this <see cref="SymbolProvider"/>
        /// </summary>
        public DeviceParameterId DeviceParameterId
        {
            get => this.deviceParameterId;
            set
            {
                // Null is stored but skips the cast below, so the assigner's parameter type keeps
                // its previous value.
                this.deviceParameterId = value;

                if (value == null)
                {
                    return;
                }

                ((OscSwitchGenericAssignerFunction) this.GenericAssignerFunction).ParameterType = value.ParameterType;
            }
        }

        /// <summary>
        /// Updates the value of the OSC Hardware driven by this function.
        /// </summary>
        protected override void UpdateHardware()
        {
           // The boolean goes through OptionsManager before sending, so the value on the wire may
           // not be a plain bool.
           SendValue(DeviceParameterId, OptionsManager.MeterMaxOptionVal(CurrentBoolValue.BoolValue));
        }

        /// <summary>
        /// Sends the specified OSC <see paramref="argument"/> for the specified parameter.
        /// </summary>
        /// <param name="parameterId">The parameter type and instance to send the message to.</param>
        /// <param name="argument">The value to send.</param>
        public void SendValue(DeviceParameterId parameterId, object argument)
        {
            // All sending goes through the owning table; this class does not address the device
            // itself.
            table.UpdateAssembly(parameterId, argument);
        }

        void ISendsAndReceivesOscMessages.ReSendCurrentValue()
        {
            this.RefreshHardware();
        }

        /// <summary>
        /// Sets this function to the value received from the OSC device.
        /// </summary>
        /// <param name="value">The received value.</param>
        private void HandleReceivedValue(double value)
        {
            // A switch has no receivingValue guard, so a received value may be sent straight back
            // through UpdateHardware.
            traceSource.TraceEvent(TraceEventType.Verbose, 0, "HandleOscMessage: {0}", value.ToString());
            // OptionsManager turns the received double into a bool, so the threshold is decided
            // there.
            this.SetValue(BoolValueEventArgs.GetBoolValueEventArgs(OptionsManager.MeterMaxOptionValue(value)), false, FunctionNewValueOrigin.Unknown);
        }

        /// <summary>
        /// Handles the OSC commands received from the OSC device which should be given
        /// to this function.
        /// Expecting a single double argument, which will be used to set the Function.
        /// </summary>
        /// <param name="argument">The message containing the values for this function.</param>
        public void HandleOscMessage(OscMessage argument)
        {
            if (argument.Count <= 0)
                return;
            object obj = argument[0];
            // A switch accepts only a double first argument. Int or bool arguments are ignored.
            if (!(obj is double))
                return;
            double value = (double)obj;
            this.HandleReceivedValue(value);
        }

        /// <summary>
        /// Creates a new <see cref="SymbolProvider"/>.
        /// </summary>
        public SymbolProvider(FunctionId functionId, string[] labels, DockingPaneDesigner table) : base(defaultValue, false)
        {
            this.table = table;
            // Storage is always the transient OSC section, unlike the other functions, which use
            // the table's AutoSection.
            SetFunctions(new OscSwitchGenericAssignerFunction(functionId, labels, this),
                new SnapshotStorageGenericStorage(this, AutoSection.Osc), new NoGenericGrouping(this));
        }
    }
}
