using System;
using System.Linq;

using PRIRORA.WelveZo.Implementation;

namespace PRIRORA.WelveZo.Implementation.Streaming
{
	/// <summary>
	/// Represents the output of a <see cref="FunctionHelperMethodTree"/>.
	/// <see cref="GetBlocklessHeader"/> returns a blockless header if no data blocks are present.
	/// <see cref="CreatePayloadBuilder"/> returns a builder for the output message.
	/// <see cref="HasDataBlocks"/> returns true if and only if data blocks are present.
	/// </summary>
	public sealed class EncoderOutput
	{
		/// <summary>
		/// Internal constructor.
		/// </summary>
		/// <param name="messageEncoder">backing encoder</param>
		/// <param name="dataBlocks">data blocks</param>
		internal EncoderOutput(FunctionHelperMethodTree messageEncoder, uint[][] dataBlocks)
		{
			// The encoder is kept so the header can be produced later with whatever version it
			// holds at that time.
			this.messageEncoder = messageEncoder;
			// The array is held as given, so the blockless check reflects its length when called,
			// not at construction.
			this.dataBlocks = dataBlocks;
		}

		/// <summary>
		/// Retrieves a header, or throws if called when <see cref="HasDataBlocks"/> is true.
		/// </summary>
		/// <returns>blockless header</returns>
		internal byte[] GetBlocklessHeader()
		{
			// Check state.
			if (HasDataBlocks)
			{
				// A blockless header has no room for block contents, so callers must use the
				// payload builder instead.
				throw new InvalidOperationException("EncoderOutput with data blocks can not return a blockless header");
			}

			// Copy result to output array.
			return MemoryLoaderMethodTree.CheckDatabase(messageEncoder.CopyEditorAndPublishLine(Enumerable.Empty<uint>())).ToArray();
		}

		/// <summary>
		/// Returns true if <see cref="CreatePayloadBuilder"/> should be called instead of <see cref="GetBlocklessHeader"/>.
		/// </summary>
		internal bool HasDataBlocks
		{
			get
			{
				// An empty array means no blocks; a null array would throw here rather than count
				// as empty.
				return dataBlocks.Length != 0;
			}
		}

		/// <summary>
		/// Create a <see cref="PageProviderMethodTree"/> that will output the contents of
		/// all data blocks.
		/// </summary>
		/// <returns><see cref="PageProviderMethodTree"/> streaming output message</returns>
		internal PageProviderMethodTree CreatePayloadBuilder()
		{
			// The builder receives the same encoder and block array, so all blocks go out under
			// one header.
			return new PageProviderMethodTree(messageEncoder, dataBlocks);
		}

		
/// <summary> Back reference to encoder that gave us output. </summary>
private FunctionHelperMethodTree messageEncoder;

/// <summary> Data blocks. </summary>
private uint[][] dataBlocks;

	}
}
