/*
 * Builds the word streams for a parameter's data. Each stream starts with the dereferencing words.
 * For the update and setting forms, the codec's encoding of State follows, and only the update
 * form ends with the result code. The methods are iterators, so the null-state check runs on the
 * first enumeration, not at the call.
 */
using System;
using System.Collections.Generic;
using PRIRORA.WelveZo.Implementation;
using PRIRORA.WelveZo.Implementation.Streaming;

namespace PRIRORA.WelveZo.Implementation
{
    internal static class ConfigContext
    {
        /// <summary>
        /// Update form: dereferencing words, then the encoded state, then one trailing word holding
        /// the result code.
        /// </summary>
        public static IEnumerable<uint> ConnectWindow(this ParameterData data, TypeCodec codec)
        {
            var state = data.State;
            if (state == null)
            {
                throw new InvalidOperationException("State must be non-null to encode for update");
            }

            foreach (var word in ParameterDeferencing.EncodeDereferencing(data))
            {
                yield return word;
            }

            foreach (var word in codec.Encode(data.State))
            {
                yield return word;
            }

            // The result code is cast to a single word and is always the last word of the stream.
            yield return (uint)data.ResultCode;
        }

        /// <summary>
        /// Setting form: the same layout as the update form but without the trailing result code.
        /// </summary>
        public static IEnumerable<uint> TestStream(this ParameterData data, TypeCodec codec)
        {
            var state = data.State;
            if (state == null)
            {
                throw new InvalidOperationException("State must be non-null to encode for setting");
            }

            foreach (var word in ParameterDeferencing.EncodeDereferencing(data))
            {
                yield return word;
            }

            foreach (var word in codec.Encode(data.State))
            {
                yield return word;
            }
        }

        /// <summary>
        /// Emits only the dereferencing words, with no state, so no null-state check is needed.
        /// </summary>
        public static IEnumerable<uint> DetachBookmark(this ParameterData data)
        {
            return ParameterDeferencing.EncodeDereferencing(data);
        }
    }
}
