/*
 * A real-valued assigner function, displayed as a real number, that forwards each real input to
 * the subscribers of its event.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    internal class ConnectionDictionary : RealAssignerFunction
    {
        public ConnectionDictionary(string name, AssignerRegularity regularity, int index,
            int subIndex, double defaultValue, double minimum, double maximum,
            string[] legends)
            : base(name, regularity, index, subIndex, DisplayAs.DisplayAsReal, defaultValue,
                minimum, maximum, double.NaN, double.NaN, double.NaN, double.NaN, InputValidity.InputValid)
        {
            // Legends are supplied by the caller rather than fixed in the class.
            AddLegends(legends);
        }


        protected override void Input(ValueEventArgs e)
        {
            // Any input that is not a RealValueEventArgs is ignored without notice.
            var realArgs = e as RealValueEventArgs;
            if (realArgs != null)
            {
                // The delegate is copied to a local so that an unsubscribe between the null check
                // and the call cannot leave it null.
                System.Action<double> handler = handlerDisposedAndcurrentKeywords;
                if (handler != null)
                {
                    handler(realArgs.RealValue);
                }
            }
        }

        public event System.Action<double> handlerDisposedAndcurrentKeywords;
    }
}
