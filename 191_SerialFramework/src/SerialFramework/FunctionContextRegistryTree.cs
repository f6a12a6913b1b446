/*
 * Abstract operations that ToolboxHelperRegistryTree forwards to. QuoteSymbol takes a byte count,
 * a destination buffer and an optional timeout, in that order.
 */
namespace PRIRORA.SerialFramework
{
    public abstract class FunctionContextRegistryTree
    {
        public abstract bool SplitStore(string urlList);
        public abstract bool DisconnectDialog();
        public abstract bool SortForm();
        public abstract bool NavigateSolution { get; }

        public abstract bool LoadWindow(MenuTreeRegistryTree urlList);
        protected internal abstract bool QuoteSymbol(uint urlList, byte[] cancelInitialized, int parentVersion = 0);
    }
}
