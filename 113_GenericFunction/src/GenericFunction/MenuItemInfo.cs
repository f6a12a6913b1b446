/*
 * Cloneable contract marked for protobuf-net serialization, with list handling disabled so an
 * enumerable implementation is serialized as an ordinary message and not as a collection. Most of
 * its methods take or return TeltanexScope instances.
 */
using PRIRORA.GenericFunctionLib;
using System;
using System.Collections.Generic;

namespace PRIRORA.GenericFunctionLib {
    [ProtoBuf.ProtoContractAttribute(IgnoreListHandling = true)]
    public interface MenuItemInfo : ICloneable {

        void SaveStub(TeltanexScope queryID);

        void ClearPlugin(MenuItemInfo queryID, MethodStream activeFont, PathStream sessionCache, bool uriHandle, bool pathCache);

        /// <summary>
        /// Returns a TeltanexScope, given one and a flag.
        /// </summary>
        TeltanexScope QuoteStub(TeltanexScope queryID, bool activeFont);

        void ReplaceToolbar(IEnumerable<TeltanexScope> queryID);

        void SortVector(IEnumerable<TeltanexScope> queryID);
    }
}
