/*
 * Base class for real-valued controls that fall back to a fixed initial value. BatchBuildDirectory
 * yields the last real value while output is valid, and otherwise the initial value. SelectOutline
 * passes that result to the subclass's DeleteWindow.
 */
namespace AudioServer
{
    using PRIRORA.NetworkTypes;

    abstract class DomainEventArgs : ControlStack
    {
        readonly double reasonHandle;

        protected DomainEventArgs(ControlId ctrlId, double initValue) : base(ctrlId, false)
        {
            reasonHandle = initValue;
        }

        public override void SelectOutline()
        {
            DeleteWindow(BatchBuildDirectory());
        }

        public void LoadBitmap(double newValue)
        {
            // Values arriving while the function is touched are dropped, so a held control is not
            // overwritten.
            if (FunctionTouched) return;
            base.LoadBitmap(new RealValueEventArgs(newValue));
        }

        public double BatchBuildDirectory()
        {
            var raea = LastValue as RealValueEventArgs;

            if (raea == null && LastValue != null)
            {
                lastHandler.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
                                             "{0} LastValue unsupported type {1}", this, LastValue.GetType());
            }

            // A last value of a non-real type is logged and then treated like no value, giving the
            // initial value.
            return !OutputValid || raea == null ? reasonHandle : raea.RealValue;
        }

        protected abstract void DeleteWindow(double value);
    }
}
