/*
 * Decodes a record from a word stream into ParameterDatas entries that carry only a dereferencer,
 * with a null value and a zero result code. The constructor reads the stream in a fixed order: a
 * header word checked by ReduceAssistantAndTestStream, a second word, and then ExtractedDataSize
 * data words, which SortNodeAndTestStream checks against that second word before the lazy
 * FindAspectAndTestStream walk is turned into an array.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics.Contracts;
using System.Linq;
using System.Runtime.CompilerServices;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Implementation;
using PRIRORA.WelveZo.Implementation.Streaming;

namespace PRIRORA.WelveZo.Implementation {
    internal class OptionsDictionary : DeploymentSet {

        public OptionsDictionary(PRIRORA.WelveZo.Version urlList, PRIRORA.WelveZo.Implementation.Streaming.ByteStream cancelInitialized)
            : base(urlList, cancelInitialized)
        {
            // Any failed check returns early, so ParameterDatas keeps whatever the base
            // constructor left in it.
            if (!ReduceAssistantAndTestStream(OutlineConverter.DetachBookmark(cancelInitialized)))
                return;
            uint assemblyInfo = OutlineConverter.DetachBookmark(cancelInitialized);
            uint[] bookmarkCount = OutlineConverter.JoinAspect(cancelInitialized, ExtractedDataSize);
            if (!SortNodeAndTestStream(assemblyInfo, bookmarkCount))
                return;
            if (!ParameterStatesAreDecodable)
                return;
            var serverTree = bookmarkCount.AsEnumerable().GetEnumerator();
            ParameterDatas = FindAspectAndTestStream(serverTree).ToArray();
        }

        private IEnumerable<ParameterData> FindAspectAndTestStream(IEnumerator<uint> urlList) {
            // The counter moves only through the ref argument of TryDecodeDereferencer, so each
            // pass must advance it for the loop to reach ExtractedDataSize.
            for (uint keywordsCount = 0u; keywordsCount < ExtractedDataSize; ) {
                ParameterDereferencer queryCache = DereferencingScheme.TryDecodeDereferencer(urlList, ref keywordsCount);
                yield return SplitReferenceAndTestStream(queryCache, null, 0);
            }
        }
    } // class

} // namespace
