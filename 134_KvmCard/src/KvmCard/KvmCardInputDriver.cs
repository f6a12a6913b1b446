/*
 * Input driver for twelve KVM card GPIs whose states arrive over the assigner network. Its nested
 * function, registered per KVM card under the name KvmCardInputsDriver, receives GpioCollection
 * values from the client-side inputs control that KvmCardGpioBridge assigns to that name. It then
 * applies them to the driver.
 */
using PRIRORA.AssignerLib;
using PRIRORA.GpiIO;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.GpioLib;
using PRIRORA.Severity;

namespace KvmCard
{
    internal sealed class KvmCardInputDriver : InputDriverBase
    {
        /// <summary>
        /// The base is sized for 12 inputs, and the function is built with this driver and the
        /// trace source it needs to forward states.
        /// </summary>
        public KvmCardInputDriver(SeverityTraceSource traceSource) 
            : base(12)
            => new InputsFunction(this, traceSource, "KvmCardInputsDriver", AssignerRegularity.PerKvmCard, 0, 0);

        public override int Index => 1;

        private class InputsFunction : AssignerFunction
        {                                
            private readonly KvmCardInputDriver            driver;
            private readonly SeverityTraceSource           trace;

            public InputsFunction(  KvmCardInputDriver inputDriver, 
                                    SeverityTraceSource traceSource, 
                                    string name,
                                    AssignerRegularity regularity, int minRegularity, int index)
                : base(name,
                    regularity,
                    minRegularity,
                    index,
                    DisplayAs.DisplayAsGpiStates,
                    null,
                    InputValidity.InputValid,
                    OutputValidity.OutputValid,
                    DisplayUnits.DisplayUnitsUnknown,
                    LedColourType.NotSet,
                    true)
            {
                driver = inputDriver;
                trace = traceSource;
            }


            /// <summary>
            /// Values of any other type are dropped silently; a GPI collection is traced and passed
            /// to ApplyStates unchanged.
            /// </summary>
            protected override void Input(ValueEventArgs e)
            {
                GpioCollectionValueEventArgs gpioCollectionValueEventArgs = e as GpioCollectionValueEventArgs;
                if (gpioCollectionValueEventArgs == null)
                    return;
                trace.TraceInformation("Received GPI states from client Control.");
                driver.ApplyStates(gpioCollectionValueEventArgs.GpioCollection);
            }
        }
    }
}
