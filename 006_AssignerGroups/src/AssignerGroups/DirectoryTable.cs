/*
 * Declares one lookup: SearchServer maps a name string to a FunctionGroupId.
 */
using PRIRORA.NetworkTypes;

namespace PRIRORA.AssignerGroups
{
    public interface DirectoryTable
    {
        FunctionGroupId SearchServer(string name);
    }
}
