namespace PRIRORA.AssignerLib
{
    /// <summary>
    /// Base factory class for assigner functions that forward typed input values to subscribers
    /// </summary>
    /// <typeparam name="TValue">Type of the values carried by the input.</typeparam>
    internal class PluginFactory<TValue> : PRIRORA.AssignerLib.AssignerFunction
    {
        /// <summary>
        /// An input of the template typed param is expected, e.g we will cast the value of a GenericValueEventArgs to the template type
        /// </summary>
        public PluginFactory(string name, int functionLogLevel, PRIRORA.NetworkTypes.AssignerRegularity assignerRegularity, int functionIdx)
            : base(name, assignerRegularity, functionLogLevel, functionIdx, default(PRIRORA.NetworkTypes.DisplayAs),
                   null, PRIRORA.NetworkTypes.InputValidity.GenericOnly, PRIRORA.NetworkTypes.OutputValidity.GenericOnly,
                  PRIRORA.NetworkTypes.DisplayUnits.Enum, PRIRORA.NetworkTypes.LedColourType.Undefined, true)
        {
        }

        /// <summary>
        /// Only generic value events are forwarded; any other event type is ignored without error.
        /// </summary>
        protected internal override void Input(PRIRORA.NetworkTypes.ValueEventArgs valuesID)
        {
            PRIRORA.NetworkTypes.GenericValueEventArgs value = valuesID as PRIRORA.NetworkTypes.GenericValueEventArgs;

            if (value != null)
            {
                // The boxed value is unboxed to TValue, so a value of another type throws
                // InvalidCastException here; nothing is raised when no subscriber is attached.
                valuesEvent?.Invoke((TValue)(object)value.Value);
            }
        }

        //Event which subclasses can wire to to follow input value updates.
        public event System.Action<TValue> valuesEvent;
    }
}
