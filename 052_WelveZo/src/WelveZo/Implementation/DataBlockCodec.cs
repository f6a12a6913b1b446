using System;
using System.Linq;

using SolteRen;

using PRIRORA.UtilsLib;

using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Implementation;
using PRIRORA.WelveZo.Implementation.Streaming;

using Version = PRIRORA.WelveZo.Version;

namespace PRIRORA.WelveZo.Implementation
{
	/// <summary>
	/// Workhorse class for codecs (encoders/decoders) for data blocks.
	/// </summary>
	internal abstract class DataBlockCodec : DisposableObject, IReportsDecodingErrors
	{
		#region Protected

		/// <summary>
		/// A message is "jumbo" if it is longer than this.
		/// </summary>
		public static readonly uint MaxNonJumboSizeBytes = ConMon.MessagePayload.MaxStaticSizeBytes * 4 * 100;

		/// <summary>
		/// Checks whether a message size is within the non-jumbo limit.
		/// </summary>
		/// <param name="sizeBytes">message size in bytes</param>
		/// <returns>true if message is not jumbo, else false</returns>
		protected static bool IsAcceptableSize(uint sizeBytes)
		{
			// The limit is inclusive; a size exactly equal to it still counts as non-jumbo.
			return sizeBytes <= MaxNonJumboSizeBytes;
		}

		/// <summary>
		/// "Upcasts" a parameter to the appropriate <see cref="ParameterData"/> depending on its type
		/// Non-exact matches result in the base type.
		/// </summary>
		/// <param name="dereferencer">parameter to convert</param>
		/// <param name="state">parameter state</param>
		/// <param name="result">parameter result</param>
		/// <returns>most derived <see cref="ParameterData"/> possible for <paramref name="dereferencer"/></returns>
		protected static ParameterData CreateParameterData(ParameterDereferencer dereferencer = null, object state = null, ResultCode result = default(ResultCode))
		{
			if (dereferencer != null)
			{
				// The channel number is checked first, so a dereferencer that has both a channel
				// and an ownership domain becomes channel data.
				if (dereferencer.ChannelNumber != null)
				{
					return new ParameterChannelData(result, dereferencer.ChannelNumber, state);
				}

				if (dereferencer.OwnershipDomain != null)
				{
					return new OwnershipDomainData(dereferencer.OwnershipDomain, result, state);
				}
			}

			// Used when no dereferencer is given, or when it has neither a channel nor an
			// ownership domain.
			return new ParameterData(result, state);
		}

		/// <summary>
		/// Gets the parameter dereferencing scheme for the parameter in use.
		/// </summary>
		protected ParameterDeferencing.Scheme DereferencingScheme
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets the data size for the parameter in use.
		/// </summary>
		protected uint ExtractedDataSize
		{
			get;
			private set;
		}

		/// <summary>
		/// Sets <see cref="ExtractedDataSize"/> and sets <see cref="DataAssumedCorrupt"/> if the size is jumbo.
		/// </summary>
		/// <param name="size">data size</param>
		/// <returns>true if the size is acceptable, else false</returns>
		protected bool SetExtractedDataSize(uint size)
		{
			// Zero means the size is not yet set, so a size of zero can be stored and then stored
			// again without tripping this check.
			if (ExtractedDataSize != 0)
			{
				throw new InvalidOperationException("ExtractedDataSize may only be set once");
			}

			// The size is stored even when it is jumbo, so callers can still report the value that
			// was rejected.
			ExtractedDataSize = size;
			if (IsAcceptableSize(ExtractedDataSize))
			{
				// not jumbo
				return true;
			}

			// jumbo
			DataAssumedCorrupt = true;
			return false;

		}

		/// <summary>
		/// Sets <see cref="DataFailedChecksum"/> and returns <c>false</c> if checksum does not match.
		/// </summary>
		/// <param name="checksum">assumed checksum</param>
		/// <param name="data">data to calculate the checksum over</param>
		protected bool VerifyChecksum(uint checksum, uint[] data)
		{
			if (CommandConverterMethodTree.PublishLine(data) != checksum)
			{
				// The flag stays set once raised, so one failed block is still visible after later
				// blocks pass.
				DataFailedChecksum = true;
				return false;
			}

			return true;
		}

		/// <summary>
		/// Gets the <see cref="TypeCodec"/> of the parameter corresponding to our id.
		/// </summary>
		/// <param name="codecLookup">source of type codecs</param>
		/// <returns>type codec of the parameter</returns>
		protected TypeCodec GetTypeCodec(ILooksUpTypeCodecs codecLookup)
		{
			PriroraAssert.Assert(codecLookup != null);
			return codecLookup.GetTypeEncoder(Id);
		}

		#endregion

		#region IReportsDecodingErrors

		public bool ParameterStatesAreDecodable
		{
			get;
			private set;
		}

		public bool DataFailedChecksum
		{
			get;
			private set;
		}

		public bool DataAssumedCorrupt
		{
			get;
			private set;
		}

		public ParameterStateCollection ExtractResourceAndPublishLine
		{
			get
			{
				// Before any decoding, or when decoding was skipped, an empty collection is
				// returned rather than null.
				return new ParameterStateCollection(Id, ParameterDatas ?? Enumerable.Empty<ParameterData>());
			}
		}

		/// <summary>
		/// Gets or sets the <see cref="ParameterData"/> decoded.
		/// </summary>
		protected ParameterData[] ParameterDatas
		{
			get;
			set;
		}
		
		#endregion
		
/// <summary>
/// Creates a codec for the parameter read from <paramref name="stream"/> following data format <paramref name="version"/>.
/// </summary>
/// <param name="version">parameter data format in use</param>
/// <param name="stream">stream holding the parameter being encoded/decoded</param>
protected DataBlockCodec(Version version, ByteStream stream)
{
	PriroraAssert.Assert(stream != null);
	// The id must be read before anything else, since every later step depends on it.
	Id = AspectInvokerMethodTree.RebuildServer(stream);
	if (ProtocolVersioning.VersionHasLegacyParameterVersioning(version))
	{
		// Legacy versions carry an extra field after the id; it is read and discarded only to move
		// the stream past it.
		MemoryLoaderMethodTree.PublishLine(stream);
	}
	ParameterStatesAreDecodable = ParameterIdHelpers.IsDefined(Id);

	// If we can't decode the parameter, don't attempt to decode the build data
	if (!ParameterStatesAreDecodable)
	{
		// The scheme is left unset for an unknown id, so subclasses must check
		// ParameterStatesAreDecodable before using it.
		return;
	}
	DereferencingScheme = new ParameterDeferencing.Scheme(Id);
}

/// <summary>
/// Parameter id.
/// </summary>
public readonly ParameterId Id;

	}
}
