/*
 * Pairs a panning generic function with a destination. The function exposes itself and its pan
 * helper and reacts to enable changes; the destination learns of gain changes and reports its
 * formats.
 */
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.AudioServer.PathLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.AudioServer.Common.ProcessingBlockLib
{
    public interface IPanningGenericFunction
    {
        GenericFunction AsGenericFunction { get; }
        PanGenericFunctionHelper PanFunctionHelper { get; }
        void UpdateOnEnableChanged(bool enabled);
    }
    
    public interface IPanningDest
    {
        void PanGainsChanged();
        void GetDestFormats(out Format format, out Format[] formats);
    }
}
