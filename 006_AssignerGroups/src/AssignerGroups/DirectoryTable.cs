using PRIRORA.NetworkTypes;

namespace AssignerGroups
{
    /// <summary>
    /// Looks up a function group id by name.
    /// </summary>
    public interface DirectoryTable
    {
        FunctionGroupId SearchServer(string name);
    }
}
