using System;
using System.Collections.Generic;

using PRIRORA.WelveZo.Implementation;
using PRIRORA.WelveZo.Implementation.Streaming;

namespace PRIRORA.WelveZo.Implementation
{
	/// <summary>
	/// Some common utilities for wrapping EncoderOutputs and dealing with TypeCodecs.
	/// </summary>
	internal static class ParameterDataEncoding
	{	
		/// <summary>
		/// Enumerates a parameter to be updated.
		/// </summary>
		/// <param name="parameterData">the parameter to be updated</param>
		/// <param name="typeCodec">the type codec</param>
		/// <returns>encoded parameter to be updated</returns>
		public static IEnumerable<uint> EncodeForUpdate(this ParameterData parameterData, TypeCodec typeCodec)
		{
			// Checked before the first word is produced, but because this is an iterator it only
			// throws once enumeration begins.
			if (parameterData.State == null)
			{
				throw new InvalidOperationException("State must be non-null to encode for update");
			}

			// Identify the parameter we're updating.
			foreach (uint encoded in ParameterDeferencing.EncodeDereferencing(parameterData))
			{
				// The identifying words come first so the receiver knows which parameter and codec
				// the state words belong to.
				yield return encoded;
			}

			// Present current state to app for update.
			foreach (uint encoded in typeCodec.Encode(parameterData.State))
			{
				yield return encoded;
			}

			// Signal done with updating.
			yield return unchecked((uint)(int)parameterData.ResultCode);
		}

		/// <summary>
		/// Enumerates a parameter to be set.
		/// </summary>
		/// <param name="parameterData">the parameter to be set</param>
		/// <param name="typeCodec">the type codec</param>
		/// <returns>encoded parameter to be set</returns>
		public static IEnumerable<uint> EncodeForSet(this ParameterData parameterData, TypeCodec typeCodec)
		{
			if (parameterData.State == null)
			{
				// As with update, this is raised on first enumeration, not when the method is
				// called.
				throw new InvalidOperationException("State must be non-null to encode for setting");
			}

			// Identify the parameter we're setting.
			foreach (uint encoded in ParameterDeferencing.EncodeDereferencing(parameterData))
			{
				yield return encoded;
			}

			// Present new state to app for updating.
			foreach (uint encoded in typeCodec.Encode(parameterData.State))
			{
				// Unlike an update, no result code follows, so the receiver must not expect a
				// trailing word.
				yield return encoded;
			}
		}
		
		/// <summary>
		/// Enumerates a parameter whose state should not be modified.
		/// </summary>
		/// <param name="parameterData">the parameter whose state should not be modified</param>
		/// <returns>encoded parameter whose state should not be modified</returns>
		public static IEnumerable<uint> EncodeUnmodified(this ParameterData parameterData)
		{
			// Only the identifying words are sent and no state follows, which is how a value is
			// left unchanged.
			return ParameterDeferencing.EncodeDereferencing(parameterData);
		} 
	}
}
