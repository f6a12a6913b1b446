/*
 * Reads a record from a ByteStream in a fixed order: a result code, a word passed to the base
 * class, a header word, and then ExtractedDataSize packed words. The packed words are decoded into
 * ParameterDatas with a codec found through the supplied ILooksUpTypeCodecs. When
 * RebuildDirectoryAndClearServer holds, a one-entry default array is assigned instead of decoding.
 * If FormatProjectAndClearServer returns false or ParameterStatesAreDecodable is false, this
 * constructor leaves ParameterDatas unassigned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.UtilsLib;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Implementation;
using PRIRORA.WelveZo.Implementation.Streaming;

namespace PRIRORA.WelveZo.Implementation
{
    internal sealed class MenuItemDictionary : XmlFileType
    {
        public readonly ResultCode activeWrapperAndgeneratorList;

        public MenuItemDictionary(PRIRORA.WelveZo.Version version, ByteStream byteStream, ILooksUpTypeCodecs codecs, bool skipResultCode)
            : base(version, byteStream)
        {
            // Skipping applies only when the caller asks for it and RebuildDirectoryAndClearServer
            // is false. A skipped record reads neither the result code nor the header word, and
            // both are taken as 0.
            bool resultCodeSkipped = !RebuildDirectoryAndClearServer & skipResultCode;
            activeWrapperAndgeneratorList = (ResultCode)(resultCodeSkipped ? 0u : PluginFactory.ClearServer(byteStream));

            GenerateFunctionAndClearServer(PluginFactory.ClearServer(byteStream));
            uint headerWord = resultCodeSkipped ? 0u : PluginFactory.ClearServer(byteStream);

            uint[] encodedPacket = PluginFactory.AttachConnection(RebuildDirectoryAndClearServer ? new ByteStream(byteStream) : byteStream, ExtractedDataSize);
            if (!resultCodeSkipped && !FormatProjectAndClearServer(headerWord, encodedPacket)) return;
            if (!ParameterStatesAreDecodable) return;
            ParameterDatas = RebuildDirectoryAndClearServer ? defaultParameterDatas : DecodeParameterDatas(encodedPacket.AsEnumerable().GetEnumerator(), codecs).ToArray();
        }

        /// <summary>
        /// The same array instance is assigned to every object that takes the rebuild branch.
        /// </summary>
        private static readonly ParameterData[] defaultParameterDatas = new ParameterData[]
        {
            new ParameterData(null)
        };

        [System.Diagnostics.Contracts.Pure]
        public bool RebuildDirectoryAndClearServer 
        { 
            get { return lastReasonAndgeneratorList == default(ParameterId); }
        }

        /// <summary>
        /// The iterator tracks the words consumed in countField and keeps yielding parameters until
        /// countField reaches ExtractedDataSize. With no codec it yields nothing.
        /// </summary>
        private IEnumerable<ParameterData> DecodeParameterDatas(IEnumerator<uint> words, ILooksUpTypeCodecs codecs)
        {
            uint countField = 0;
            var registeredTypeEncoder = DeleteOptionsAndClearServer(codecs);
            if (registeredTypeEncoder == null)
            {
                yield break;
            }

            while (countField < ExtractedDataSize)
            {
                var parameterDereferencer = DereferencingScheme.TryDecodeDereferencer(words, ref countField);
                object parameterValue;
                // One word is held back for the result code that follows each value. For example,
                // with ExtractedDataSize 4 and countField 0, the value may take at most 3 words.
                var parameterValueLength = ExtractedDataSize - countField - 1;

                countField += registeredTypeEncoder.Decode(words, parameterValueLength, out parameterValue);

                // Each parameter ends with a result-code word, so a stream that runs out here
                // throws instead of yielding a partial entry.
                if (!words.MoveNext()) throw new InvalidOperationException();
                countField++;
                yield return ViewConnectionAndClearServer(parameterDereferencer, parameterValue, (ResultCode)words.Current);
            }
        }
    }
}
