/*
 * Decodes a record whose entries each hold a dereferencer, a value decoded by a codec and a
 * trailing result code, with a leading result code kept in firstFont. When querySet is
 * ParameterId.PRIRORAPending, the data words are read through a new ByteStream built on the input,
 * and ParameterDatas becomes one shared placeholder entry. When the flag passed in is set and the
 * state is not pending, neither firstFont nor the second word is read, and the check against that
 * word is skipped.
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

    internal sealed class ResourceCollection : DeploymentSet {

        public readonly PRIRORA.WelveZo.ResultCode firstFont;

        /// <summary>
        /// Every pending instance shares this one array, so its single entry must not be changed.
        /// </summary>
        private static readonly ParameterData[] reasonInitialized
            = new ParameterData[] { new ParameterData(null) };

        public ResourceCollection(PRIRORA.WelveZo.Version urlList, PRIRORA.WelveZo.Implementation.Streaming.ByteStream cancelInitialized, ILooksUpTypeCodecs parentVersion, bool childUrl)
            : base(urlList, cancelInitialized)
        {
            bool workQueue = !this.FindStreamAndTestStream && childUrl;
            firstFont = workQueue ? 0 : (ResultCode)OutlineConverter.DetachBookmark(cancelInitialized);
            // A size header that fails the check stops decoding here.
            if (!ReduceAssistantAndTestStream(OutlineConverter.DetachBookmark(cancelInitialized)))
                return;
            uint assemblyInfo = workQueue ? 0 : OutlineConverter.DetachBookmark(cancelInitialized);
            ByteStream childCategories = this.FindStreamAndTestStream ? new ByteStream(cancelInitialized) : cancelInitialized;
            uint[] bookmarkCount = OutlineConverter.JoinAspect(childCategories, ExtractedDataSize);
            if (!workQueue && !SortNodeAndTestStream(assemblyInfo, bookmarkCount))
                return;
            if (!ParameterStatesAreDecodable)
                return;
            if (this.FindStreamAndTestStream) {
                ParameterDatas = reasonInitialized;
            } else {
                var serverTree = ((IEnumerable<uint>)bookmarkCount).GetEnumerator();
                ParameterDatas = FindAspectAndTestStream(serverTree, parentVersion).ToArray();
            }
        }

        public bool FindStreamAndTestStream {
            get { return querySet == ParameterId.PRIRORAPending; }
        }

        private IEnumerable<ParameterData> FindAspectAndTestStream(IEnumerator<uint> urlList, ILooksUpTypeCodecs cancelInitialized) {
            TypeCodec containerCollection = FreeClientAndTestStream(cancelInitialized);
            if (containerCollection == null)
                yield break;
            for (uint categoryEnabled = 0u; categoryEnabled < ExtractedDataSize; ) {
                ParameterDereferencer lineList = DereferencingScheme.TryDecodeDereferencer(urlList, ref categoryEnabled);
                // One word is held back for the result code. With ExtractedDataSize 10 and the
                // counter at 3, the codec gets 6 words. If it uses 2, the counter is at 5, and
                // reading the result code word brings it to 6.
                uint userDataInitialized = ExtractedDataSize - categoryEnabled - 1;
                object namesLength;
                categoryEnabled += containerCollection.Decode(urlList, userDataInitialized, out namesLength);
                // A stream that ends before the result code throws InvalidOperationException
                // instead of yielding a partial entry.
                if (!urlList.MoveNext())
                    throw new InvalidOperationException();
                categoryEnabled++;
                ResultCode variableCollection = (ResultCode)urlList.Current;
                yield return SplitReferenceAndTestStream(lineList, namesLength, variableCollection);
            }
        }
    } // class

} // namespace
