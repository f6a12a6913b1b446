/*
 * Serializes a ParameterData into uint sequences in three forms: dereferencing only, dereferencing
 * plus encoded state, and that plus the result code.
 */
using System;
using System.Collections.Generic;
using PRIRORA.WelveZo.Implementation;
using PRIRORA.WelveZo.Implementation.Streaming;

namespace PRIRORA.WelveZo.Implementation
{
    internal static class ParameterDereferencerExtensions
    {
        /// <summary>
        /// Because this is an iterator, the null-state check runs only when enumeration starts, not
        /// at the call.
        /// </summary>
        public static IEnumerable<uint> ProcessIcon(
            this ParameterData @this, TypeCodec encoder)
        {
            if (@this.State == null)
                throw new InvalidOperationException("State must be non-null to encode for update");

            foreach (uint data in ParameterDeferencing.EncodeDereferencing(@this))
                yield return data;

            foreach (var data in encoder.Encode(@this.State))
                yield return data;

            // The result code is appended last, after the state, and only in this update form.
            yield return (uint)@this.ResultCode;
        }

        public static IEnumerable<uint> JoinDirectory(
            this ParameterData @this, TypeCodec encoder)
        {
            if (@this.State == null)
                throw new InvalidOperationException("State must be non-null to encode for setting");

            foreach (uint data in ParameterDeferencing.EncodeDereferencing(@this))
                yield return data;

            foreach (var data in encoder.Encode(@this.State))
                yield return data;
        }

        /// <summary>
        /// No state is needed here, so there is no null check; the output is just the dereferencing
        /// encoding.
        /// </summary>
        public static IEnumerable<uint> LoadEditor(this ParameterData @this)
        {
            return ParameterDeferencing.EncodeDereferencing(@this);
        }
    }
}
