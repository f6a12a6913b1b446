using System;
using System.Collections.Generic;
using System.Linq;

using PRIRORA.UtilsLib;

using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Implementation;
using PRIRORA.WelveZo.Implementation.Streaming;

using Version = PRIRORA.WelveZo.Version;

namespace PRIRORA.WelveZo.Implementation
{
	/// <summary>
	/// Base class which is implemented by the two sides of a stream.
	/// </summary>
	internal abstract class ParameterStream : DisposableObject, FunctionHelperMethodTree
	{
		protected ParameterStream(ParameterId parameterId)
		{
			// Start by attempting to use the highest supported version the vendor has to offer
			CurrentVersion = ProtocolVersioning.HighestSupportedVersion;
			Id = parameterId;
		}

		#region Protected

		/// <summary>
		/// Offset for start of payload version code.
		/// </summary>
		protected const uint PayloadVersionOffset = 1;
		
		/// <summary>
		/// Offset for start of data returned by EncodePayload().
		/// </summary>
		protected abstract uint DataOffset { get; }

		/// <summary>
		/// Parameter id.
		/// </summary>
		public readonly ParameterId Id;

		/// <summary>
		/// Gets or sets the version currently in use on this stream.
		/// </summary>
		public Version CurrentVersion
		{
			get;
			set;
		}

		/// <summary>
		/// Gets the <see cref="TypeCodec"/> of the parameter corresponding to our id.
		/// </summary>
		/// <param name="codecLookup">source of type codecs</param>
		/// <returns>type codec of the parameter</returns>
		protected TypeCodec GetTypeCodec(ILooksUpTypeCodecs codecLookup)
		{
			// Unlike DataBlockCodec, there is no assertion here, so a null lookup fails at the
			// call itself.
			return codecLookup.GetTypeEncoder(Id);
		}
		
		/// <summary>
		/// Returns an encoded message in a watchable form.
		/// </summary>
		/// <param name="data">raw data</param>
		/// <returns>watchable encoding of <paramref name="data"/></returns>
		protected abstract IEnumerable<uint> EncodePayload(IEnumerable<uint> data);
		
		/// <summary>
		/// Creates an <see cref="EncoderOutput"/> for this stream and the given data blocks.
		/// </summary>
		/// <param name="dataBlocks">data blocks</param>
		/// <returns>a <see cref="EncoderOutput"/> holding this stream and the data blocks</returns>
		protected EncoderOutput CreateOutput(uint[][] dataBlocks)
		{
			return new EncoderOutput(this, dataBlocks);
		}

		#endregion

		#region MessageEncoder
		uint FunctionHelperMethodTree.ConnectPartitionAndPublishLine
		{
			get
			{
				// If the version has a length in the main header, add in the bytes for that
				return unchecked((ushort)(ProtocolVersioning.VersionHasLegacyParameterVersioning(CurrentVersion) ? 2 : 1) + DataOffset);
			}
		}

		IEnumerable<uint> FunctionHelperMethodTree.CopyEditorAndPublishLine(IEnumerable<uint> data)
		{
			// The header is built lazily, so it uses the CurrentVersion in effect when the
			// sequence is enumerated.
			return EncodeHeader().Concat(EncodePayload(data));
		}
		
		private IEnumerable<uint> EncodeHeader()
		{
			// High 16 bits distinguish mesages (which are unbounded in length) vs
			// datablocks (which have length limits) in this protocol.
			foreach (uint payloadHeaderWord in AspectInvokerMethodTree.PublishLine(Id))
			{
				yield return payloadHeaderWord;
			}

			// Low 16 bits are version - so 0 is version 0, and so on.
			// The version field is optional on the incoming decoding side of the channel,
			// but absent it is implied that the version is 0
			if (ProtocolVersioning.VersionHasLegacyParameterVersioning(CurrentVersion))
			{
				// The version word is sent only for legacy-versioned protocols; receivers that do
				// not find it assume version 0.
				yield return PayloadVersionOffset;
			}
		}
		#endregion
	}
}
