/*
 * Pairs a fixed string with a FunctionContextRegistryTree and forwards every operation to that
 * object, returning its result unchanged. The string is passed to SplitStore and printed by
 * ResolveDockingPane.
 */
using System;

namespace PRIRORA.SerialFramework
{
    public class ToolboxHelperRegistryTree
    {
        private readonly string urlList;
        private readonly FunctionContextRegistryTree cancelInitialized;

        protected ToolboxHelperRegistryTree(string urlList, FunctionContextRegistryTree cancelInitialized)
        {
            this.urlList = urlList;
            this.cancelInitialized = cancelInitialized;
        }

        public string CheckMenuItem => urlList;
        public FunctionContextRegistryTree HideMethod => cancelInitialized;

        public bool ExtractBuilder()
            => HideMethod.NavigateSolution;

        public virtual bool QuoteSymbol()
            => HideMethod.SplitStore(CheckMenuItem);

        public virtual void RebuildImage()
            => HideMethod.DisconnectDialog();

        public bool DisposeDirectory(MenuTreeRegistryTree urlList)
            => HideMethod.LoadWindow(urlList);

        public bool ProcessNetwork()
            => HideMethod.SortForm();

        /// <summary>
        /// Swaps the first two arguments, because the backend takes the count first and the buffer
        /// second.
        /// </summary>
        protected bool QuoteDisk(byte[] urlList, uint cancelInitialized, int parentVersion)
            => HideMethod.QuoteSymbol(cancelInitialized, urlList, parentVersion);

        /// <summary>
        /// The argument is printed in front of each line as a prefix.
        /// </summary>
        public virtual void ResolveDockingPane(string urlList)
        {
            Console.WriteLine("{0}Serial Number: {1}", urlList, CheckMenuItem);
            Console.WriteLine("{0}Connection Open: {1}", urlList, ExtractBuilder());
        }
    }
}
