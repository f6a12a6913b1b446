/*
 * A real-valued assigner function shown as a gain and bounded by the minimum, maximum and default
 * passed in. It forwards each real input value to whoever subscribes to its
 * currentLogAndreasonCount event, and takes its legends from the keywords array.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using System;

namespace AudioServer
{
    internal class FunctionAttribute : RealAssignerFunction
    {
        public FunctionAttribute(
            string name,
            AssignerRegularity regularity,
            int regular,
            int subIndex,
            double minValue,
            double maxValue,
            double defaultValue,
            string[] keywords)

            : base(name,
                regularity,
                regular,
                subIndex,
                DisplayAs.DisplayAsGain,
                minValue,
                maxValue,
                defaultValue)
        {
            AddLegends(keywords);
        }

        protected override void Input(ValueEventArgs e)
        {
            // Inputs that are not real values cast to null and are dropped without raising the
            // event.
            RealValueEventArgs rfv = e as RealValueEventArgs;

            if (rfv != null)
            {
                // Copying the delegate to a local before the null check means a subscriber removed
                // between the check and the call cannot cause a null invocation.
                Action<double> handler = currentLogAndreasonCount;
                if (handler != null)
                {
                    handler(rfv.RealValue);
                }
            }
        }

        public event Action<double> currentLogAndreasonCount;
    }
}
