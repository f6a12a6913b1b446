/*
 * Decodes a record the same way as OptionsDictionary, but each entry also carries a value decoded
 * by a TypeCodec taken from the lookup passed to the constructor. The header, the second word and
 * the ExtractedDataSize data words are read in that order. A failed check returns early, and a
 * missing codec ends the iterator at once, so ParameterDatas becomes an empty array.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics.Contracts;
using System.Linq;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Implementation;
using PRIRORA.WelveZo.Implementation.Streaming;

namespace PRIRORA.WelveZo.Implementation {

    internal class RegistrySite : DeploymentSet {

        public RegistrySite(PRIRORA.WelveZo.Version urlList, PRIRORA.WelveZo.Implementation.Streaming.ByteStream cancelInitialized, PRIRORA.WelveZo.Implementation.Streaming.ILooksUpTypeCodecs parentVersion)
            : base(urlList, cancelInitialized)
        {
            if (!ReduceAssistantAndTestStream(OutlineConverter.DetachBookmark(cancelInitialized)))
                return;
            uint assemblyInfo = OutlineConverter.DetachBookmark(cancelInitialized);
            uint[] bookmarkCount = OutlineConverter.JoinAspect(cancelInitialized, ExtractedDataSize);
            if (!SortNodeAndTestStream(assemblyInfo, bookmarkCount))
                return;
            if (!ParameterStatesAreDecodable)
                return;
            var serverTree = bookmarkCount.AsEnumerable().GetEnumerator();
            ParameterDatas = FindAspectAndTestStream(serverTree, parentVersion).ToArray();
        }

        private IEnumerable<ParameterData> FindAspectAndTestStream(IEnumerator<uint> urlList, ILooksUpTypeCodecs cancelInitialized) {
            TypeCodec containerCollection = FreeClientAndTestStream(cancelInitialized);
            if (containerCollection == null)
                yield break;
            for (uint categoryEnabled = 0u; categoryEnabled < ExtractedDataSize; ) {
                ParameterDereferencer lineList = DereferencingScheme.TryDecodeDereferencer(urlList, ref categoryEnabled);
                // The codec is told how many data words are left. With ExtractedDataSize 10 and
                // the dereferencer ending at 3, it gets 7. If Decode reports that it used 2, the
                // counter moves to 5 for the next entry.
                uint userDataInitialized = ExtractedDataSize - categoryEnabled;
                object namesLength;
                // Decode reads from the same enumerator the dereferencer used, so the two take
                // turns over one shared word sequence.
                categoryEnabled += containerCollection.Decode(urlList, userDataInitialized, out namesLength);
                yield return SplitReferenceAndTestStream(lineList, namesLength, 0);
            }
        }
    } // class

} // namespace
