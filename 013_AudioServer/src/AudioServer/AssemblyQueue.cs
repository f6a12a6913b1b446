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
    /// A simple OscFunction implemented by an IntRealGenericFunction that can be stored in a snapshot.
    /// </summary>
    internal class AssemblyQueue : IntRealGenericFunction, ISendsAndReceivesOscMessages, IOscReusableFunction
    {
        /// <summary>
        /// These constants are not used below; the constructor and reset repeat the literals 0 and
        /// 1. Change all of them together if the range changes.
        /// </summary>
        private const int DefaultMin = 0;
        private const int DefaultMax = 1;
        private readonly DockingPaneDesigner table;
        /// <summary>
        /// This is true only while a value received from the device is being applied.
        /// UpdateHardware uses it to avoid echoing that value straight back.
        /// </summary>
        private bool receivingValue;
        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("OscPathIntFunction", SourceLevels.Information);
        private static readonly RealValueEventArgs defaultValue = new RealValueEventArgs(0);
        private DeviceParameterId deviceParameterId;

        /// <summary>
        /// The<see cref="DeviceParameterId"/> to use when sending values for this <see cref="AssemblyQueue"/>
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
            // Values that came from the device are sent back only when the table's QuoteOptions is
            // set. All locally made changes are always sent.
            if (!this.receivingValue || this.table.QuoteOptions)
                this.SendValue(this.DeviceParameterId, CurrentIntValue);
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
        private void HandleReceivedValue(int value)
        {
            traceSource.TraceEvent(TraceEventType.Verbose, 0, "HandleOscMessage: {0}", value.ToString());
            this.receivingValue = true;
            // The flag is reset after SetValue returns. If SetValue throws, the flag stays true
            // and later echoes are suppressed.
            this.SetValue(new RealValueEventArgs(value), false, FunctionNewValueOrigin.Unknown);
            this.receivingValue = false;
        }

        /// <summary>
        /// Handles the OSC commands received from the OSC device which should be given
        /// to this function.
        /// Expecting a single int argument, which will be used to set the Function.
        /// </summary>
        /// <param name="argument">The message containing the values for this function.</param>
        public void HandleOscMessage(OscMessage argument)
        {
            // Empty messages and messages whose first argument is not an int are ignored without
            // any trace. A float sent for this parameter is therefore dropped.
            if (argument.Count <= 0)
                return;
            object obj = argument[0];
            if (!(obj is int))
                return;
            int value = (int)obj;
            this.HandleReceivedValue(value);
        }

        /// <summary>
        /// Creates a new <see cref="AssemblyQueue"/>.
        /// </summary>
        public AssemblyQueue(FunctionId functionId, string[] labels, DockingPaneDesigner table)
            : base(defaultValue, 0d, 1d, double.NaN, double.NaN)
        {
            this.table = table;
            // The function is displayed as an integer and stored in the section the table
            // supplies.
            SetFunctions(new KnobGenericAssignerFunction(functionId, DisplayAs.DisplayAsInt, labels, this, false), new SnapshotStorageGenericStorage(this, table.AutoSection), new NoGenericGrouping(this));
        }

        #region IOscReusableFunction implementation
        /// <summary>
        /// Resets the function for reuse.
        /// </summary>
        public void ResetForReuse()
        {
            // Restores the default 0..1 range before the function is reused for another parameter.
            SetGroupedMinMax(0d, 1d);
        }

        /// <summary>
        /// Configures the OSC function using the specified OsParameterSettings for reuse.
        /// </summary>
        /// <param name="parameterSettings">The OSC parameter settings.</param>
        public void ConfigureForReuse(OscParameterSettings parameterSettings)
        {
            if (parameterSettings == null)
            {
                // A null setting is normal for a function that still has its default range. It is
                // logged only when an earlier configuration left a different range in place.
                if (GroupedMin != 0d || GroupedMax != 1d)
                {
                    traceSource.TraceEvent(TraceEventType.Error, 0, "ConfigureForReuse: parameter setting is null.");
                }
                return;
            }

            BoundedParameterSettings<double, int> integerParameterSetting = parameterSettings as BoundedParameterSettings<double, int>;

            if (integerParameterSetting == null)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "ConfigureForReuse: invalid parameter setting type. Accepted type is BoundedParameterSettings<double, int>.");
                return;
            }

            // Only straight-through values take the device range. Translated values keep the
            // current range, and the missing-translator case is only logged.
            if (!parameterSettings.DeviceParameterId.IsStraightThroughValue)
            {
                if (!integerParameterSetting.HasTranslator)
                {
                    traceSource.TraceEvent(TraceEventType.Error, 0, "ConfigureForReuse: parameter setting is not straight through value and no translator is defined.");
                }
                return;
            }
            SetGroupedMinMax(integerParameterSetting.Min, integerParameterSetting.Max);
        }
        #endregion
    }
}
