using System;

namespace PRIRORA.SolraLor.Parameters
{
    /// <summary>
    /// A parameter's value that changed: the new value, the value before, and whether the
    /// new value came from the device (a native value) rather than from a request.
    /// </summary>
    public class ParameterValueUpdatedEventArgs<T> : ParameterValueEventArgs<T>
    {
        public ParameterValueUpdatedEventArgs(T value, T oldValue, bool updatingFromNativeValue)
            : base(value)
        {
            OldValue = oldValue;
            UpdatingFromNativeValue = updatingFromNativeValue;
        }

        public T OldValue { get; private set; }

        public bool UpdatingFromNativeValue { get; private set; }
    }
}
