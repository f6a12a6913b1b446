/*
 * Extension methods that turn a ParameterData into words. All three start with its dereferencing
 * words. The update form adds the state encoded by the codec and the result code, the setting form
 * adds only the state, and EnableQueue returns the dereferencing words alone, as AddinType uses.
 */
namespace PRIRORA.WelveZo.Implementation
{
    using System;
    using System.Collections.Generic;
    using Streaming;

    static class ViewTable
    {
        public static IEnumerable<uint> RegisterTreeNode(this ParameterData parameterData, TypeCodec codec)
        {
            // These are iterators, so the null-state exception is thrown on first enumeration, not
            // at the call.
            if (parameterData.State == null)
            {
                throw new InvalidOperationException("State must be non-null to encode for update");
            }
            foreach (uint dereferenceWord in ParameterDeferencing.EncodeDereferencing(parameterData))
            {
                yield return dereferenceWord;
            }
            foreach (uint stateWord in codec.Encode(parameterData.State))
            {
                yield return stateWord;
            }
            // The result code is written last, after the state words.
            yield return (uint)parameterData.ResultCode;
        }
        
        public static IEnumerable<uint> ExtractControl(this ParameterData parameterData, TypeCodec codec)
        {
            // As in the update form, this throws only when the sequence is first enumerated.
            if (parameterData.State == null)
            {
                throw new InvalidOperationException("State must be non-null to encode for setting");
            }
            foreach (uint dereferenceWord in ParameterDeferencing.EncodeDereferencing(parameterData))
            {
                yield return dereferenceWord;
            }
            foreach (uint stateWord in codec.Encode(parameterData.State))
            {
                yield return stateWord;
            }
        }
        public static IEnumerable<uint> EnableQueue(this ParameterData parameterData) => ParameterDeferencing.EncodeDereferencing(parameterData);
    }
}
