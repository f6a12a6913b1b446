/*
 * Base for numeric automation controls: when pushed, it reduces the last displayed value to a
 * number and hands it to the subclass, and incoming numbers are applied only while the control is
 * not touched.
 */
using PRIRORA.NetworkTypes;
using NumberValue = PRIRORA.NetworkTypes.RealValueEventArgs;

namespace AudioServer
{
    internal abstract class TreeNodeEventArgs : ProcessTable
    {
        private readonly double defaultValue;

        protected TreeNodeEventArgs(ControlId id, double defaultValue)
            : base(id)
        {
            this.defaultValue = defaultValue;
        }


        public override void UpdateDeployment()
        {
            this.ToggleView(ReduceTreeNode());
        }


        protected abstract void ToggleView(double value);

        public void ReplaceTeltanex(double value)
        {
            if (!this.FunctionTouched)
                this.ReplaceTeltanex(new NumberValue(value));
        }


        public double ReduceTreeNode()
        {
            var numberValue = this.LastValue as NumberValue;
            if (numberValue == null && this.LastValue != null)
            {
                idInitialized.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
                    "{0} LastValue unsupported type {1}", this, this.LastValue.GetType());
            }

            // Example: with defaultValue 0 and a last value of 0.5, a valid output yields 0.5; an
            // invalid output or a missing or non-numeric value yields 0.
            return !this.OutputValid || numberValue == null ? this.defaultValue : numberValue.RealValue;
        }
    }
}
