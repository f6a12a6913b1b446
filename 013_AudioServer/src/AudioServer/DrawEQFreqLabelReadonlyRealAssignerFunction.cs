using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    /// <summary>
    /// Read-only frequency label of one draw EQ band: shows the band's fixed frequency (range of the
    /// block's frequency knobs, 20 Hz to 20 kHz).
    /// </summary>
    internal class DrawEQFreqLabelReadonlyRealAssignerFunction : ReadonlyRealAssignerFunction
    {
        public DrawEQFreqLabelReadonlyRealAssignerFunction(string name, AssignerRegularity regularity, int regular, int index, double frequency)
            : base(name, regularity, regular, index, DisplayAs.DisplayAsFreq, frequency, 20, 20000)
        {
        }
    }
}
