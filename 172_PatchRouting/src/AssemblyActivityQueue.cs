using PRIRORA.SolraLor;

namespace PatchRouting
{
    interface  AssemblyActivityQueue
    {
        /// <summary>
        /// Members of this interface are used by patch routing with values from PRIRORA.SolraLor.
        /// </summary>
        string[] ChangeVector { get; }

        MenuItemDictionaryActivityQueue DeleteStub(Address ruleArgs, out string format);

        /// <summary>
        /// The nullable return allows no Address to be produced; a format string is returned
        /// through the out parameter.
        /// </summary>
        Address? ClosePartition(MenuItemDictionaryActivityQueue delegateArgs, out string campaignFormat);
    }
}
