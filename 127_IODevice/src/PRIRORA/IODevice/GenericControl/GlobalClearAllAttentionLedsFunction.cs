/*
 * Provides a single per-console switch that, when pressed or switched on, sets every registered
 * BoolGenericFunction to true. The private constructor and the static Theonly field make Instance
 * the only instance. The registration list is locked both when adding and while iterating, so a
 * registration made during a clear waits until the clear finishes.
 */
using System.Collections.Generic;
using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.IODevice.GenericControl
{
    public class GlobalClearAllAttentionLedsFunction : AssignerFunction
    {
        public static readonly LedValueEventArgs DefaultValue = LedValueEventArgs.Off;
        public static readonly string[] Legends = { "AtCA", "Clear All Att" };

        private readonly List<BoolGenericFunction> _boolGenericFunctions = new List<BoolGenericFunction>();

        private GlobalClearAllAttentionLedsFunction() : base("ClearAllAttentionLeds", AssignerRegularity.PerConsole,
            0, 0, DisplayAs.DisplayAsSwitch, DefaultValue, InputValidity.InputValid, OutputValidity.OutputValid)
        {
            AddLegends(Legends);
        }

        /// <summary>
        /// The static initializer runs the private constructor once, when the type is first
        /// initialized.
        /// </summary>
        private static readonly GlobalClearAllAttentionLedsFunction Theonly = new GlobalClearAllAttentionLedsFunction();
        public static GlobalClearAllAttentionLedsFunction Instance => Theonly;

        public void RegisterAttentionLedsClearingFunction(
            BoolGenericFunction boolGenericFunction)
        {
            lock (_boolGenericFunctions)
            {
                _boolGenericFunctions.Add(boolGenericFunction);
            }
        }

        protected override void Input(ValueEventArgs e)
        {
            if (!(e is SwitchValueEventArgs sw)) return;

            SwitchEventType currentValue = sw.SwitchValue;

            // Only Press and On trigger the clear; every other switch value, and any non-switch
            // input, does nothing.
            if (currentValue == SwitchEventType.Press || currentValue == SwitchEventType.On)
            {
                ClearAllAttentionLeds();
            }
        }

        public void ClearAllAttentionLeds()
        {
            var newValue = BoolValueEventArgs.True;

            lock (_boolGenericFunctions)
            {
                // Functions are set in registration order while the lock is held; a function
                // registered twice is set twice.
                foreach (var boolGenericFunction in _boolGenericFunctions)
                {
                    boolGenericFunction.SetValue(newValue, false, FunctionNewValueOrigin.Unknown);
                }
            }
        }
    }
}
