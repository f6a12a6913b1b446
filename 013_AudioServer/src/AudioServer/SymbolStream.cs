using PRIRORA.NetworkTypes;
using PRIRORA.OscControl;
using PRIRORA.OscControl.Assigner;
using PRIRORA.PriroraRugOsc.Core;
using PRIRORA.UtilsLib;
using PRIRORA.Severity;
using System;
using System.Diagnostics;
using PRIRORA.GenericFunctionLib;

namespace AudioServer
{
    /// <summary>
    /// A simple OscFunction implemented by a RealGenericFunction that can be stored in a snapshot.
    /// </summary>
    internal class SymbolStream : RealGenericFunction, ISendsAndReceivesOscMessages, IOscReusableFunction
    {
        /// <summary>
        /// These constants are not used; the constructor, reset and null check repeat 0 and 100 as
        /// literals.
        /// </summary>
        private const double DefaultMin = 0d;
        private const double DefaultMax = 100d;
        private readonly DockingPaneDesigner table;
        /// <summary>
        /// Set only while a value from the device is being applied, so UpdateHardware can suppress
        /// the echo back to it.
        /// </summary>
        private bool receivingValue;
        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("OscPathRealFunction", SourceLevels.Information);
        private static readonly RealValueEventArgs defaultValue = new RealValueEventArgs(0d);
        private DeviceParameterId deviceParameterId;

        /// <summary>
        /// The<see cref="DeviceParameterId"/> to use when sending values for this <see cref="SymbolStream"/>
        /// </summary>
        public DeviceParameterId DeviceParameterId
        {
            get => this.deviceParameterId;
            set => this.deviceParameterId = value;
        }

        /// <summary>
        /// Updates the value of the OSC Hardware driven by this function.
        /// </summary>
        protected override void UpdateHardware()
        {
            // A received value is sent back only when the table's QuoteOptions allows it. Local
            // changes are always sent.
            if (!this.receivingValue || this.table.QuoteOptions)
                this.SendValue(this.DeviceParameterId, CurrentRealValue.RealValue);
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
        /// Sets this function to the value received from the OSC device.
        /// </summary>
        /// <param name="value">The received value.</param>
        private void HandleReceivedValue(double value)
        {
            traceSource.TraceEvent(TraceEventType.Verbose, 0, "HandleOscMessage: {0}", value.ToString());
            this.receivingValue = true;
            // The flag is cleared only if SetValue returns normally.
            this.SetValue(new RealValueEventArgs(value), false, FunctionNewValueOrigin.Unknown);
            this.receivingValue = false;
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
            // Only a double or float first argument is accepted; any other type is ignored
            // without any trace.
            if (!(obj is double) && !(obj is float))
                return;
            double value = obj is float ? (float)obj : (double)obj;
            this.HandleReceivedValue(value);
        }

        /// <summary>
        /// Creates a new <see cref="SymbolStream"/>.
        /// </summary>
        public SymbolStream(FunctionId functionId, string[] labels, DockingPaneDesigner table) : base(defaultValue, 0d, 100d, double.NaN, double.NaN)
        {
            this.table = table;
            // Three-decimal display and offset real storage set this apart from the integer
            // function.
            SetFunctions(new KnobGenericAssignerFunction(functionId, DisplayAs.DisplayAsReal, labels, this, false), new OffsetRealSnapshotStorageGenericStorage(this, table.AutoSection), new NoGenericGrouping(this));
        }

        #region IOscReusableFunction implementation
        /// <summary>
        /// Resets the function for reuse.
        /// </summary>
        public void ResetForReuse()
        {
            // Restores the default 0..100 range before reuse.
            SetGroupedMinMax(0d, 100d);
        }

        /// <summary>
        /// Configures the OSC function using the specified OsParameterSettings for reuse.
        /// </summary>
        /// <param name="parameterSettings">The OSC parameter settings.</param>
        public void ConfigureForReuse(OscParameterSettings parameterSettings)
        {
            if (parameterSettings == null)
            {
                // A null setting is logged only when a non-default range would be left behind.
                if (GroupedMin != 0d || GroupedMax != 100d)
                {
                    traceSource.TraceEvent(TraceEventType.Error, 0, "ConfigureForReuse: parameter setting is null.");
                }
                return;
            }

            // The device-side type here is float, although the error text below names int.
            BoundedParameterSettings<double, float> realParameterSetting = parameterSettings as BoundedParameterSettings<double, float>;

            if (realParameterSetting == null)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "ConfigureForReuse: invalid parameter setting type. Accepted type is BoundedParameterSettings<double, int>.");
                return;
            }

            // A translated value keeps its current range, and the range is applied only for
            // straight-through ids.
            if (!parameterSettings.DeviceParameterId.IsStraightThroughValue)
            {
                if (!realParameterSetting.HasTranslator)
                {
                    traceSource.TraceEvent(TraceEventType.Error, 0, "ConfigureForReuse: parameter setting is not straight through value and no translator is defined.");
                }
                return;
            }
            SetGroupedMinMax(realParameterSetting.Min, realParameterSetting.Max);
        }
        #endregion
    }
}
