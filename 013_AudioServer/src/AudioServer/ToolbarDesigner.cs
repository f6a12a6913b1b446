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
    /// A simple OscFunction implemented by a TextGenericFunction that can be stored in a snapshot.
    /// </summary>
    internal class ToolbarDesigner : TextGenericFunction, ISendsAndReceivesOscMessages
    {
        /// <summary>
        /// Set only while received text is applied, to suppress the echo in UpdateHardware.
        /// </summary>
        private bool receivingValue;
        private readonly DockingPaneDesigner table;
        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("OscPathTextFunction");
        private static readonly TextValueEventArgs defaultValue = new TextValueEventArgs(string.Empty);
        private DeviceParameterId deviceParameterId;

        /// <summary>
        /// The<see cref="DeviceParameterId"/> to use when sending values for this <see cref="ToolbarDesigner"/>
        /// </summary>
        public DeviceParameterId DeviceParameterId
        {
            get => this.deviceParameterId;
            set => this.deviceParameterId = value;
        }

        /// <summary>
        /// Raised after each received text has been applied, not for changes made locally.
        /// </summary>
        internal event EventHandler lastNames;

        /// <summary>
        /// Updates the value of the OSC Hardware driven by this function.
        /// </summary>
        protected override void UpdateHardware()
        {
            // Received text is echoed back only when the table's QuoteOptions is set.
            if (!this.receivingValue || this.table.QuoteOptions)
                this.SendValue(this.DeviceParameterId, CurrentTextValue.TxtValue);
        }

        /// <summary>
        /// Sends the specified OSC <see paramref="argument"/> for the specified parameter.
        /// </summary>
        /// <param name="parameterId">The parameter type and instance to send the message to.</param>
        /// <param name="argument">The value to send.</param>
        public void SendValue(DeviceParameterId parameterId, object argument)
        {
            table.UpdateAssembly(parameterId, argument);
        }

        void ISendsAndReceivesOscMessages.ReSendCurrentValue()
        {
            this.RefreshHardware();
        }

        /// <summary>
        /// Sets this function to the text received from the OSC device and raises <see cref="lastNames"/>.
        /// </summary>
        /// <param name="value">The received text.</param>
        private void HandleReceivedValue(string value)
        {
            traceSource.TraceEvent(TraceEventType.Verbose, 0, "HandleOscMessage: {0}", value.ToString());
            receivingValue = true;
            this.SetValue(new TextValueEventArgs(value), false, FunctionNewValueOrigin.Unknown);
            // The flag is cleared before lastNames is raised, so handlers that change the text
            // will send it to the device.
            receivingValue = false;
            this.lastNames?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Handles the OSC commands received from the OSC device which should be given
        /// to this function.
        /// Expecting a single string argument, which will be used to set the Function.
        /// </summary>
        /// <param name="argument">The message containing the values for this function.</param>
        public void HandleOscMessage(OscMessage argument)
        {
            if (argument.Count <= 0)
                return;
            object obj = argument[0];
            // Only a string first argument is accepted. Other types are dropped without any trace.
            if (!(obj is string))
                return;
            string value = (string)obj;
            this.HandleReceivedValue(value);
        }

        /// <summary>
        /// Creates a new <see cref="ToolbarDesigner"/>.
        /// </summary>
        public ToolbarDesigner(FunctionId functionId, string[] labels, DockingPaneDesigner table) : base(defaultValue, false)
        {
            this.table = table;
            // Text is stored in the table's section, so it follows the table's snapshot behaviour.
            SetFunctions(new TextGenericAssignerFunction(functionId,  labels, this), 
                new SnapshotStorageGenericStorage(this, table.AutoSection), new NoGenericGrouping(this));
        }
    }
}
