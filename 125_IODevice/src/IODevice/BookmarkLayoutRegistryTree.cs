/*
 * Builds a device's I/O layout as a fixed grid: a number of Io entries, each holding the same
 * number of components. BuildDeviceIO numbers the Io entries from 1, and FreeProcessAndTestStream
 * pairs each one with the component array made by OrderReferenceAndTestStream. Optional namers
 * replace the default invariant-culture index labels. The Signals value and the header value set
 * on the builder are stamped onto every Io and component.
 */
using System;
using System.Linq;
using System.Globalization;

using PRIRORA.SolraLor;

namespace PRIRORA.IODevice
{
    public sealed class BookmarkLayoutRegistryTree : MenuCollectionRegistryTree
    {
        /// <summary>
        /// urlList is the Io count and parentVersion the component count per Io; childUrl names
        /// components and userDataID names Io entries, and each falls back to the index when null.
        /// </summary>
        public BookmarkLayoutRegistryTree(ushort urlList, Signals cancelInitialized, ushort parentVersion, ActivatorLayoutRegistryTree childUrl = null,OptionsInfoRegistryTree userDataID=null)
        {
            pathCountAndcancelInitialized = urlList;
            firstNodeAndcancelInitialized= cancelInitialized;
            lineAndcancelInitialized= parentVersion;
            timerDisposedAndcancelInitialized= childUrl;
            nextQueryAndcancelInitialized = userDataID;
        }
        public const UInt32 uriListAndcancelInitialized= 1;
        /// <summary>
        /// Starts at the constant 1 and is passed unchanged to every Io and component, so set it
        /// before calling BuildDeviceIO.
        /// </summary>
        public UInt32 queryHeaderAndcancelInitialized { get; set; }= uriListAndcancelInitialized;
        public override PaneContextRegistryTree[] BuildDeviceIO(IoFamilyProfile ioFamilyProfile)
        {
            System.Func<int, PRIRORA.SolraLor.Domains.Io> func = delegate(int index)
            {
                return new PRIRORA.SolraLor.Domains.Io(ioFamilyProfile.Slot, (ushort)index, ioFamilyProfile.IoStyle, nextQueryAndcancelInitialized!=null? nextQueryAndcancelInitialized.ConnectWindow(index): index.ToString(CultureInfo.InvariantCulture),firstNodeAndcancelInitialized,queryHeaderAndcancelInitialized);
            };
            // Example: an Io count of 2 with no Io namer gives Io entries labelled "1" and "2",
            // and a count of 0 gives an empty array. The query is lazy, and the ToArray below runs
            // it once.
            System.Collections.Generic.IEnumerable<PRIRORA.SolraLor.Domains.Io> ioList = System.Linq.Enumerable.Select(System.Linq.Enumerable.Range(1, (Int32)pathCountAndcancelInitialized), func);
            System.Func<PRIRORA.SolraLor.Domains.Io, PaneContextRegistryTree> func2 = FreeProcessAndTestStream;
            return System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Select(ioList, func2));
        }

        private PRIRORA.SolraLor.Domains.Component[] OrderReferenceAndTestStream(PRIRORA.SolraLor.Domains.Io urlList)
        {
            System.Func<int, PRIRORA.SolraLor.Domains.Component> func = delegate(int index)
            {
                return new PRIRORA.SolraLor.Domains.Component(urlList, (ushort)index, timerDisposedAndcancelInitialized != null ? timerDisposedAndcancelInitialized.TestStream(index) : index.ToString(CultureInfo.InvariantCulture), firstNodeAndcancelInitialized, queryHeaderAndcancelInitialized);
            };
            // Example: a component count of 3 with a ClientRegistryTree as namer gives the labels
            // "L", "R", "L" for indices 1, 2 and 3.
            return System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Select(System.Linq.Enumerable.Range(1, (int)lineAndcancelInitialized), func));
        }

        private PaneContextRegistryTree FreeProcessAndTestStream(PRIRORA.SolraLor.Domains.Io urlList)
        {
            return new PaneContextRegistryTree(urlList, OrderReferenceAndTestStream(urlList));
        }

        private readonly ushort pathCountAndcancelInitialized;
        private readonly Signals firstNodeAndcancelInitialized;
        private readonly ushort lineAndcancelInitialized;
        private readonly ActivatorLayoutRegistryTree timerDisposedAndcancelInitialized;
        private readonly OptionsInfoRegistryTree nextQueryAndcancelInitialized;
    }
}
