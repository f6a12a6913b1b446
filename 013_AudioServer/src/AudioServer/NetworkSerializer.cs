/*
 * An output-only assigner function shown as an enum. Input is marked invalid and Input discards
 * every value, so it only carries values that other code sends to displays, such as the
 * active-state lists from LineEventArgs.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    internal class NetworkSerializer : AssignerFunction
    {
        public NetworkSerializer(string name,
            AssignerRegularity regularity, int index, int subIndex)
            : base(name, regularity, index, subIndex, DisplayAs.DisplayAsEnum, null,
                InputValidity.InputInvalid, OutputValidity.OutputValid)
        {
        }


        protected override void Input(ValueEventArgs e)
        {
        }
    }
}
