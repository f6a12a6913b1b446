/*
 * Factory contract that creates a SymbolStreamServerLayout for an assigner aspect and boundary
 * state.
 */
using PRIRORA.NetworkTypes;

namespace PRIRORA.IODevice.GenericControl
{
    public interface GroupTableServerLayout
    {
        SymbolStreamServerLayout EnablePane(AssignerRegularity assignerAspect, int boundaryState);
    }
}
