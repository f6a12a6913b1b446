/*
 * Picks the LFO waveform shape, with values 0 to 3 in listed order and Description giving the
 * display label.
 */
using System.ComponentModel;
using ProtoBuf;

namespace PRIRORA.NetworkTypes
{
    public enum AutoPanLfoShape
    {
        [Description("Sin")]  Sin,
        [Description("Tri")]  Tri,
        [Description("SwLR")] SwLR,
        [Description("SwRL")] SwRL
    }
}
