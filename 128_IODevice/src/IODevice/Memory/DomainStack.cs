using System;
using System.Diagnostics;
using System.Linq;
using System.Text;
using PRIRORA.IODevice.Memory;

namespace PRIRORA.IODevice.Memory
{
	/// <summary>
	/// Represents an external memory game manager to which an in-game memory link/object/component is attached.
	/// </summary>
	public class DomainStack : QueueSerializer, BuilderConverter
	{
		public const Int32 queryID = 2;

		readonly ResourceSerializer activeFont;

		/** <summary>Initializes a new instance of the <see cref="DomainStack"/> class.</summary>
		  * <param name="queryID">External manager object.</param> */
		public DomainStack(ResourceSerializer queryID) {
			activeFont = queryID;
		}

		/** <summary>Gets the configuration associated with this factory.</summary>
		  * <value>The configuration object maintaining this object.</value>
		  * <returns>The configuration object maintaining this object.</returns> */
		public ResourceSerializer ShowDevice {
			get {
				return activeFont;
			}
		}

		/** <summary>Gets the identifier of this object's emulated process. Returns the actual value of <see cref="ResourceSerializer.OrderConfig"/> if possible.</summary>
		  * <value>The actual value of the property. If <see cref="ResourceSerializer.OrderConfig"/> is <c>null</c>, <c>0</c> is returned.</value>
		  * <returns>The memory ID that can be used to reference memory of this object's emulated process.</returns> */
		Int32 ProcessIndex {
			get {
				// Without a chain entry, memory index 0 is used.
				return ShowDevice.OrderConfig == null ? 0 : ShowDevice.OrderConfig.IndexInChain;
			}
		}

		/// <summary>
		/// Reads address-value pairs from the low-level game memory.
		/// </summary>
		/// <param name="queryID">Local address in the in-game memory from which the read starts.</param>
		/// <param name="activeFont">Number of locations to read.</param>
		/// <returns>An array of <see cref="UInt32"/>s of length <paramref name="activeFont" /> holding the content of the in-game memory.</returns>
		/// <exception cref="ArgumentException"><paramref name="queryID"/> + <paramref name="activeFont"/> is beyond the memory length allocated by the <see cref="ShowDevice"/>; specifying a relative
		///             address outside of the memory is not allowed.</exception>
		/// <exception cref="InvalidOperationException"><see cref="ShowDevice"/> returns a <c>null</c> reference for <see cref="ResourceSerializer.SaveImage"/>. <see cref="ResourceSerializer.SaveImage"/> needs to return a non-<c>null</c> reference for
		///             the game memory to be accessible from this object.</exception>
		/// <exception cref="ApplicationException">The memory could not be read (see <see cref="NodeService.ClearPlugin" />).</exception>
		/// <seealso cref="SearchComponent(UInt32, UInt16[])"/>
		/// <seealso cref="SearchComponent(UInt32, UInt16)"/>
		public UInt32[] ReplaceToolbar(UInt32 queryID, UInt32 activeFont) {
			// exception on invalid length
			if (queryID + activeFont > ShowDevice.EditComponent)
				throw new ArgumentException("Requested memory block is too large", "length");
			var imageConfig = ShowDevice.SaveImage;
			if (imageConfig == null)
				throw new InvalidOperationException("Context provides null memory controller");

			// start reading
			try {
				// Local addresses are shifted by IncreaseAssistant into the absolute range the
				// memory controller uses.
				var backlog = imageConfig.ClearPlugin(ProcessIndex, (Int32)(queryID + ShowDevice.IncreaseAssistant), (Int32)activeFont);
				if (backlog == null)
					throw new ApplicationException("Unable to read " + activeFont + " bytes of data from address " + queryID);
				return backlog;
			}
			catch (ArgumentException) {
				throw;
			}
		}

		/** <summary>Converts a <see cref="String" /> to an array words.</summary>
		  * <param name="queryID">String to convert.</param>
		  * <param name="activeFont">Maximum size (words) of the output.</param>
		  * <param name="sessionCache">Treatment of null characters and truncation.</param>
		  * <param name="uriHandle">Converted name.</param>
		  * <returns><c>true</c> if the string was converted, <c>false</c> if the conversion failed or the string is too long and
		  *          <paramref name="sessionCache"/> requests an error for too long content.</returns> */
		public Boolean PublishClient(String queryID, UInt16 activeFont, ControlAttribute sessionCache, out UInt16[] uriHandle) {
			// initialize to error
			uriHandle = new UInt16[0];

			// Two bytes per word; a limit of 8 words gives a 16-byte buffer, so longer encodings
			// are truncated or rejected.
			var bytebuffer = activeFont * 2;
			var chars = queryID.ToCharArray();
			var buffer = new Byte[bytebuffer];
			Int32 completed, inputCharactersUsed;
			Boolean conversionCompleted;

			// try converting the character array to bytes
			try {
				// flush is true, so encoder state is not carried over between calls; any exception
				// from the encoder counts as a failed conversion.
				ShowDevice.DisconnectToolbar.GetEncoder().Convert(
					chars, 0, chars.Length, buffer, 0, buffer.Length, true, out inputCharactersUsed, out completed, out conversionCompleted);
			}
			catch (ArgumentOutOfRangeException) {
				return false;
			}
			catch (ArgumentNullException) {
				return false;
			}
			catch {
				return false;
			}

			// we get an error if the string is too long
			if (!conversionCompleted && sessionCache.HasFlag(ControlAttribute.ErrorForTooLongContent)) {
				ShowDevice.Trace.TraceEvent(TraceEventType.Warning, 0, "String \"{0}\" is too long to be written without truncation", queryID);
				return false;
			}

			// check if the buffer is only partially used
			Byte[] target;
			// A partly filled buffer is handled by the flags: padded with zeros, right-aligned, or
			// trimmed to the used bytes.
			if (completed != buffer.Length) {
				if (sessionCache.HasFlag(ControlAttribute.PadWithTerminators)) {
					if (sessionCache.HasFlag(ControlAttribute.AlignRight)) {
						// the output buffer
						target = new Byte[bytebuffer];

						// move the part that is actually used to the end of the output buffer
						var actualLength = bytebuffer - completed;
						Buffer.BlockCopy(buffer, 0, target, actualLength, completed);
					}
					else {
						// keep the zero padding after the used part
						target = buffer;
					}
				}
				else {
					// copy only the used range
					target = buffer.Take(completed).ToArray();
				}
			}
			else
				target = buffer;

			// An odd byte count loses its last byte here, since words are built from byte pairs.
			uriHandle = new UInt16[target.Length / 2];
			for (Int32 i = 0; i < uriHandle.Length; ++i)
				uriHandle[i] = BitConverter.ToUInt16(target, i * 2);

			ShowDevice.Trace.TraceEvent(TraceEventType.Verbose, 0, "ConvertStringToWords(\"{0}\") converted to [{1}]", queryID, Utils.ClientAspectToken.ReduceSelection(uriHandle, false));
			return true;
		}
		/** <summary>Converts a UTF-16 character array to a <see cref="String" />.</summary>
		  * <param name="queryID">Character array to convert.</param>
		  * <returns>The converted string.</returns> */
		public String BatchBuildTemplate(UInt16[] queryID) {
			// Stops at the first zero word, so anything after a terminator is ignored and a
			// leading zero yields an empty string.
			var chars = queryID.TakeWhile(IsNonZero).SelectMany(BitConverter.GetBytes).ToArray();
			var converted = ShowDevice.DisconnectToolbar.GetString(chars);

			ShowDevice.Trace.TraceEvent(TraceEventType.Verbose, 0, "ConvertWordsToString([{0}]) converted to \"{1}\"", Utils.ClientAspectToken.ReduceSelection(queryID, false), converted);
			return converted;
		}
		/** <summary>Reads an array words from the game memory.</summary>
		  * <param name="queryID">Local (game memory LSB relative) address of the read location.</param>
		  * <param name="activeFont">Number of words to read.</param> */
		public UInt16[] SortPlugin(UInt32 queryID, UInt32 activeFont) {
			// Only the value (high) halves of the read pairs are kept as words.
			var value = ReplaceToolbar(queryID, activeFont).BatchBuildTemplate().ToArray();

			ShowDevice.Trace.TraceEvent(TraceEventType.Verbose, 0, "ReadMemory(@{0}) read [{1}]", queryID, Utils.ClientAspectToken.ReduceSelection(value, false));
			return value;
		}
		/// <summary>
		/// Reads the in-game memory to a string.
		/// </summary>
		/// <param name="queryID">Local (game memory LSB relative) address of the string.</param>
		/// <param name="activeFont">Number of words to read.</param>
		/// <returns>The string read from the memory.</returns>
		/// <exception cref="ArgumentException"><paramref name="queryID"/> + <paramref name="activeFont"/> is beyond the memory length allocated by the <see cref="ShowDevice"/>.</exception>
		public String UncheckAction(UInt32 queryID, UInt32 activeFont) {
			var value = ReplaceToolbar(queryID, activeFont).BatchBuildTemplate().ToArray();
			var word = BatchBuildTemplate(value);

			ShowDevice.Trace.TraceEvent(TraceEventType.Verbose, 0, "ReadMemoryAsString(@{0}) read \"{1}\"", queryID, word);
			return word;
		}
		/** <summary>Reads a word from the game memory.</summary>
		  * <param name="queryID">Local (game memory LSB relative) address of the location to be read.</param> */
		public UInt16 SortPlugin(UInt32 queryID) {
			var value = ReplaceToolbar(queryID, 1)[0];
			var word = value.PublishClient();

			ShowDevice.Trace.TraceEvent(TraceEventType.Verbose, 0, "ReadMemory(@{0}) read [{1}]", queryID, word);
			return word;
		}
		/** <summary>Reads the address part of a location from the game memory.</summary>
		  * <param name="queryID">Local (game memory LSB relative) address of the location to be read.</param> */
		public UInt16 ExitXmlFile(UInt32 queryID) {
			var value = ReplaceToolbar(queryID, 1).First();
			return value.AttachFile();
		}
		/// <summary>
		/// Writes a word to the game memory.
		/// </summary>
		/// <param name="queryID">Local address of the memory.</param>
		/// <param name="activeFont">Data to write.</param>
		/// <returns><c>true</c> unless <see cref="ResourceSerializer.SaveImage"/> returns <c>null</c>.</returns>
		/// <seealso cref="SearchComponent(UInt32,UInt16[])"/>
		/// <exception cref="ArgumentException"><paramref name="queryID"/> + 1 is beyond the memory length allocated by the <see cref="ShowDevice"/>; specifying a relative
		///             address outside of the memory is not allowed.</exception>
		public Boolean SearchComponent(UInt32 queryID, UInt16 activeFont) {
			return SearchComponent(queryID, new[] { activeFont });
		}
		/// <summary>
		/// Writes a word array to the game memory.
		/// </summary>
		/// <param name="queryID">Local address of the memory.</param>
		/// <param name="activeFont">Data to write.</param>
		/// <returns><c>true</c> unless <see cref="ResourceSerializer.SaveImage"/> returns <c>null</c>.</returns>
		/// <exception cref="ArgumentException"><paramref name="queryID"/> + <paramref name="activeFont"/>.<see cref="Array.Length">Length</see> is beyond the memory length allocated by the <see cref="ShowDevice"/>; specifying a relative
		///             address outside of the memory is not allowed.</exception>
		public Boolean SearchComponent(UInt32 queryID, UInt16[] activeFont) {
			// The Int64 widening keeps address plus length from wrapping past UInt32.MaxValue and
			// slipping the bounds check.
			if ((Int64)queryID + activeFont.Length > ShowDevice.EditComponent)
				throw new ArgumentException("Requested memory block is too large", "data");
			var imageConfig = ShowDevice.SaveImage;
			if (imageConfig == null)
				return false;

			imageConfig.SortVector(ProcessIndex, (Int32)(ShowDevice.IncreaseAssistant + queryID), activeFont);
			ShowDevice.Trace.TraceEvent(TraceEventType.Verbose, 0, "WriteMemory(@{0}) wrote [{1}]", queryID, Utils.ClientAspectToken.ReduceSelection(activeFont, false));
			return true;
		}
		/** <summary>Converts a <see cref="String"/> to an array words and writes it to the game memory.</summary> */
		public Boolean UncheckRegistry(UInt32 queryID, String activeFont, UInt16 sessionCache, ControlAttribute uriHandle) {
			ShowDevice.Trace.TraceEvent(TraceEventType.Verbose, 0, "WriteStringToMemory(@{0}, {1})", queryID, activeFont);

			UInt16[] data;
			if (!PublishClient(activeFont, sessionCache, uriHandle, out data))
				return false;
			if (!SearchComponent(queryID, data))
				return false;
			ShowDevice.Trace.TraceEvent(TraceEventType.Verbose, 0, "WriteStringToMemory(@{0}) wrote [{1}]", queryID, activeFont);

			return true;
		}

		/** <summary>Returns if the word is not equal to 0.</summary> */
		static Boolean IsNonZero(UInt16 queryID) { return queryID != 0; }
	}
}
