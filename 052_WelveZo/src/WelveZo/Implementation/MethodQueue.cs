/*
 * Extension methods that serialise a ParameterData into words, always starting with the
 * dereferencing words. The setting form then appends the state encoded by the given codec, and the
 * update form also adds the result code as a final word.
 */
using System.Collections.Generic;
using System;
using PRIRORA.WelveZo.Implementation;
using PRIRORA.WelveZo.Implementation.Streaming;

namespace PRIRORA.WelveZo.Implementation
{
    internal static class MethodQueue
    {
        public static IEnumerable<uint> BuildMemory(this ParameterData data, TypeCodec codec)
        {
            // As an iterator, this method checks for a null State only when enumeration starts,
            // not at the call.
            if (data.State == null)
            {
                throw new InvalidOperationException("State must be non-null to encode for update");
            }
            foreach (uint uint32 in ParameterDeferencing.EncodeDereferencing(data))
            {
                yield return uint32;
            }
            // The enumerator is disposed by the using block even if enumeration of this method
            // stops early.
            using (IEnumerator<uint> enumerator = codec.Encode(data.State).GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    yield return enumerator.Current;
                }
            }
            yield return (uint)data.ResultCode;
        }

        public static IEnumerable<uint> ClonePane(this ParameterData data, TypeCodec codec)
        {
            if (data.State == null)
            {
                throw new InvalidOperationException("State must be non-null to encode for setting");
            }
            foreach (uint uint32 in ParameterDeferencing.EncodeDereferencing(data))
            {
                yield return uint32;
            }
            foreach (uint uint32 in codec.Encode(data.State))
            {
                yield return uint32;
            }
        }

        /// <summary>
        /// Not an iterator, so it returns the dereferencing sequence directly and needs neither
        /// State nor a codec.
        /// </summary>
        public static IEnumerable<uint> LoadActivity(this ParameterData data)
        {
            return ParameterDeferencing.EncodeDereferencing(data);
        }
    }
}
