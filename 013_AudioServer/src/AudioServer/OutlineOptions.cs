using System.Diagnostics;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    /// <summary>
    /// Abstract class for the control side (transmit path) used to send
    /// information to the PA processors
    /// </summary>
    abstract class OutlineOptions : PaneSettings
    {
        private readonly double defaultValue;

        /// <summary>
        /// Sends the value over the network interface.
        /// </summary>
        /// <param name="value">Value to transmit</param>
        protected abstract void GenerateAssembly(double value);

        /// <summary>
        /// Transmit-side controls pass false to the base constructor; defaultValue is sent whenever
        /// there is no usable value.
        /// </summary>
        protected OutlineOptions(ControlId id, double defaultValue)
            : base(id, false)
        {
            this.defaultValue = defaultValue;
        }

        /// <summary>
        /// Work out the last value to push after the hold off has expired and
        /// push it to the hardware.
        /// </summary>
        public override void AddAssistant()
        {
            GenerateAssembly(ReduceDisk());
        }

        public void DisableTeltanex(double value)
        {
            // While the control is touched on the console, values from the processor are dropped
            // so they do not fight the operator.
            if (!FunctionTouched)
            {
                base.DisableTeltanex(new RealValueEventArgs(value));
            }
        }

        /// <summary>
        /// Returns defaultValue when output is invalid, when no value has been set, or when the
        /// last value is not a real value; the wrong type is also traced.
        /// </summary>
        public double ReduceDisk()
        {
            RealValueEventArgs realValue = LastValue as RealValueEventArgs;

            if (realValue == null && LastValue != null)
            {
                syncObjectPosition.TraceEvent(TraceEventType.Error, 0, "{0} LastValue unsupported type {1}", this, LastValue.GetType());
            }

            if (!OutputValid || realValue == null)
            {
                return defaultValue;
            }
            return realValue.RealValue;
        }
    }
}
