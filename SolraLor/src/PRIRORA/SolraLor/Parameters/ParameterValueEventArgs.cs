using System;

namespace PRIRORA.SolraLor.Parameters
{
    /// <summary>
    /// A parameter's value, told to listeners of the parameter's value events.
    /// </summary>
    public class ParameterValueEventArgs<T> : EventArgs
    {
        public ParameterValueEventArgs(T value)
        {
            Value = value;
        }

        public T Value { get; private set; }
    }
}
