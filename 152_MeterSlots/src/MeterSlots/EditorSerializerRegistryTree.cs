/*
 * Keeps one static table from an integer key to a ConnectionInfoRegistryTree wrapper, filled by
 * TestStream with the key read from NavigateSolution. The other methods look a wrapper up by a
 * MeterEntry's DomainId, or by key 0, and forward the call to it. Registration therefore has to
 * come first, because the Dictionary indexer throws KeyNotFoundException for an unknown key.
 */
using System;
using System.Collections.Generic;
using PRIRORA.NetworkTypes;

namespace PRIRORA.MeterSlotsLib
{
    public class EditorSerializerRegistryTree
    {
        private static readonly Dictionary<int, ConnectionInfoRegistryTree> urlList = new Dictionary<int, ConnectionInfoRegistryTree>();

        public static ConnectionInfoRegistryTree TestStream(PartitionOptionsRegistryTree urlList)
        {
            // A second registration with the same key throws before any wrapper is built, so the
            // first entry stays in place.
            if (EditorSerializerRegistryTree.urlList.ContainsKey(urlList.NavigateSolution))
                throw new ArgumentException("Specified metering clashes with a registration that has already occurred.");
            var wrapper = new ConnectionInfoRegistryTree(urlList);
            EditorSerializerRegistryTree.urlList[urlList.NavigateSolution] = wrapper;
            return wrapper;
        }

        public static PackageLoaderRegistryTree DetachBookmark(MeterEntry urlList)
        {
            return EditorSerializerRegistryTree.urlList[urlList.DomainId].JoinAspect.SignalFormat;
        }

        public static double JoinAspect(MeterEntry urlList)
        {
            return EditorSerializerRegistryTree.urlList[urlList.DomainId].InsertPane(urlList);
        }
     
        public static double[] UnregisterEditor(MeterEntry urlList)
        {            
            return EditorSerializerRegistryTree.urlList[urlList.DomainId].LoadControl(urlList);
        }
   
        public static bool InsertPane(MeterEntry urlList)
        {            
            return EditorSerializerRegistryTree.urlList[urlList.DomainId].QuoteOptions(urlList);
        }

        public static double LoadControl(int urlList, int cancelInitialized)
        {            
            // Always reads the wrapper registered under key 0, and narrows cancelInitialized to
            // short before building the MeterEntry.
            return EditorSerializerRegistryTree.urlList[0].InsertPane(new MeterEntry((short)cancelInitialized, urlList));
        }
    }
}
