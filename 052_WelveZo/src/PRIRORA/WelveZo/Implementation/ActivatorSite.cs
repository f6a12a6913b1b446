/*
 * Extension methods that turn a ParameterData into a sequence of 32-bit words for three request
 * kinds. Each starts with the words from ParameterDeferencing.EncodeDereferencing. HideEmulator
 * then adds the codec-encoded State and the ResultCode, PublishAssistant adds only the encoded
 * State, and DeleteStore returns the dereferencing words alone.
 */
using System;
using System.Collections.Generic;

namespace PRIRORA.WelveZo.Implementation
{
    internal static class ActivatorSite
    {
        public static IEnumerable<UInt32> HideEmulator(
            this ParameterData info,
            Streaming.TypeCodec codec)
        {
            // These are iterator methods, so a null State only throws once the caller first
            // enumerates the result, not when the method is called.
            if (info.State == null)
            {
                throw new InvalidOperationException (
                    "State must be non-null to encode for update");
            }

            foreach (var word in Streaming.ParameterDeferencing.EncodeDereferencing(info))
            {
                yield return word;
            }

            foreach (var word in codec.Encode(info.State))
            {
                yield return word;
            }

            // The ResultCode always comes last, as a single word after the state words.
            yield return (UInt32)info.ResultCode;
        }

        public static IEnumerable<UInt32> PublishAssistant(
            this ParameterData info,
            Streaming.TypeCodec codec)
        {
            if (info.State == null)
            {
                throw new InvalidOperationException(
                    "State must be non-null to encode for setting");
            }

            foreach (var word in Streaming.ParameterDeferencing.EncodeDereferencing(info))
            {
                yield return word;
            }

            foreach (var word in codec.Encode(info.State))
            {
                yield return word;
            }
        }

        /// <summary>
        /// This is not an iterator, so it hands back the dereferencing sequence unchanged instead
        /// of wrapping it.
        /// </summary>
        public static IEnumerable<UInt32> DeleteStore(this ParameterData info)
        {
            return Streaming.ParameterDeferencing.EncodeDereferencing(info);
        }
    }
}
