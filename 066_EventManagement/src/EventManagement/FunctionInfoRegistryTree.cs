/*
 * Abstract base for an entry that holds a value of type T, two integers fixed at construction, and
 * an optional attached ProcessStreamRegistryTree. Assigning LoadWindow always runs the derived
 * NavigateSolution hook. Replacing QuoteSymbol detaches the old object before attaching the new
 * one. Each instance also draws a random cancelInitialized from one shared static Random.
 */
using System;
using PRIRORA.NetworkTypes;
using PRIRORA.DetailedObjects;
using PRIRORA.NetworkTypes.Events;
using ProtoBuf;

namespace EventManagement
{
    public abstract class FunctionInfoRegistryTree<T>
    {
        private static readonly Random urlList = new Random();

        /// <summary>
        /// Taken from the shared Random when the instance is created, independent of the
        /// constructor parameter that has the same name.
        /// </summary>
        public readonly int cancelInitialized = urlList.Next();

        private readonly int parentVersion;
        private readonly int childUrl;
        private T userDataID = default(T);
        private ProcessStreamRegistryTree categoryID;

        public int DisconnectDialog { get { return parentVersion; } }

        public int SortForm { get { return childUrl; } }

        public T LoadWindow { get { return userDataID; } set { userDataID = value; NavigateSolution(); } }

        public ProcessStreamRegistryTree QuoteSymbol
        {
            get { return categoryID; }
            // Order matters: FindMenu runs on the outgoing object before the field changes, and
            // DeleteSolution runs on the incoming one after it; a null on either side skips that
            // call.
            protected set { if (categoryID != null) categoryID.FindMenu();  categoryID = value; if (categoryID != null) categoryID.DeleteSolution(); }
        }

        public abstract void QuoteOptions();

        protected abstract void NavigateSolution();

        protected FunctionInfoRegistryTree(int urlList, int cancelInitialized)
        {
            childUrl = urlList;
            parentVersion = cancelInitialized;
            // This runs NavigateSolution from inside the base constructor, before any derived
            // constructor body, so an override must cope with derived fields still unset.
            LoadWindow = default(T);
        }
    }
}
