/*
 * Serves memory reads, writes and string conversion on top of a PackageProviderServerLayout
 * context. Every memory access goes through CleanAddin or GenerateDockingPane. Each of these
 * checks the range against ExtractImage, shifts the local address by EditDomain and calls the
 * context's SaveMemory controller with FreeDisk's chain index. Word reads keep the upper 16 bits
 * of each stored value, except UncheckMethod, which keeps the lower 16. Strings are encoded with
 * the context's SearchAspect encoding into at most maxWords words, shaped by the style flags, and
 * decoded up to the first zero word.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using PRIRORA.UtilsLib;

namespace PRIRORA.IODevice.Memory
{
	public class SolutionTokenServerLayout : ClientContextServerLayout, PathResolverServerLayout 
	{
		public const int nextPropStore = 2;
		private readonly PackageProviderServerLayout context;
		public SolutionTokenServerLayout(PackageProviderServerLayout context) 
		{
			this.context = context;
		}
		public PackageProviderServerLayout ExitActivator 
		{ 
			get { return context; } 
		}
		private int ChainIndex 
		{ 
			get 
			{
				ActivitySetServerLayout freeDisk = ExitActivator.FreeDisk;
				// Chain index 0 is used when the context has no FreeDisk window.
				return freeDisk != null ? freeDisk.IndexInChain : 0;
			} 
		}

#region MemoryProvider impl
		public uint[] CleanAddin(uint address, uint length) 
		{
			// Example: ExtractImage 100 allows address 90 with length 10 but rejects length 11.
			if (address + length > ExitActivator.ExtractImage) 
			{
				throw new ArgumentException("Requested memory block is too large", "length");
			}
			StubInvokerServerLayout memory = ExitActivator.SaveMemory;
			if (memory == null) 
			{
				// A missing controller throws on read, whereas GenerateDockingPane returns false
				// in that case.
				throw new InvalidOperationException("Context provides null memory controller");
			}
			uint[] result;
			try 
			{
				uint[] values = memory.CleanAddin(ChainIndex, (int)(address + ExitActivator.EditDomain), (int)length);
				if (values == null) 
				{
					object[] parts = new object[4];
					parts[0] = "Unable to read ";
					parts[1] = length;
					parts[2] = " bytes of data from address ";
					parts[3] = address;
					throw new ApplicationException(string.Concat(parts));
				}
				result = values;
			}
			catch (ArgumentException) 
			{
				throw;
			}
			return result;
		}
		public bool DeployIcon(string text, ushort maxWords, MemoryProviderServerLayout style, out ushort[] words) 
		{
			// Assigned first, so the out value is an empty array on every false return.
			words = new ushort[0];
			// The buffer holds exactly maxWords words; because flush is true, the encoder reports
			// completed as false when not all characters fit.
			int byteCount = (int)(maxWords * 2);
			char[] chars = text.ToCharArray();
			byte[] bytes = new byte[byteCount];
			int charsUsed;
			int bytesUsed;
			bool completed;
			byte[] result;
			try 
			{
				ExitActivator.SearchAspect.GetEncoder().Convert(chars, 0, chars.Length, bytes, 0, bytes.Length, true, out charsUsed, out bytesUsed, out completed);
			}
			catch (ArgumentOutOfRangeException) 
			{
				return false;
			}
			catch (ArgumentNullException) 
			{
				return false;
			}
			catch
			{
				return false;
			}
			// Truncation is refused only when throwOnTooLong is set; otherwise the encoded prefix
			// is kept.
			if (!completed && ((style & MemoryProviderServerLayout.throwOnTooLong) == MemoryProviderServerLayout.throwOnTooLong)) 
			{
                ExitActivator.Trace.TraceEvent(TraceEventType.Warning, 0, "String \"{0}\" is too long to be written without truncation", new object[]
				{
					text
				});
				return false;
			}
			if (bytesUsed != bytes.Length) 
			{
				// Example with maxWords 4 (8 bytes) and 4 bytes used: this flag keeps all 8 bytes,
				// right-aligned after 4 zero bytes if lastCharacterAsTerminatingCharacter is also
				// set, else followed by zeros; without it the result is cut to 4 bytes, 2 words.
				if ((style & MemoryProviderServerLayout.returnEmptyStringIfTooLong) == MemoryProviderServerLayout.returnEmptyStringIfTooLong) 
				{
					if ((style & MemoryProviderServerLayout.lastCharacterAsTerminatingCharacter) == MemoryProviderServerLayout.lastCharacterAsTerminatingCharacter) 
					{
						result = new byte[byteCount];
						int padding = byteCount - bytesUsed;
						Buffer.BlockCopy(bytes, 0, result, padding, bytesUsed);
					}
					else 
					{
						result = bytes;
					}
				}
				else 
				{
					result = bytes.Take(bytesUsed).ToArray<byte>();
				}
			}
			else 
			{
				result = bytes;
			}
			// Byte pairs become words in BitConverter's machine byte order.
			words = new ushort[result.Length / 2];
			for (int i = 0; i < words.Length; i++) 
			{
				words[i] = BitConverter.ToUInt16(result, i * 2);
			}
	        ExitActivator.Trace.TraceEvent(TraceEventType.Verbose, 0, "ConvertStringToWords(\"{0}\") converted to [{1}]", new object[]
			{
				text,
				words.SearchPartition(false, true)
			});
			return true;
		}
		/// <summary>
		/// Convert an array of words to a string
		/// </summary>
		/// <param name="words">Words to convert, up to the first zero word</param>
		/// <returns>The decoded string</returns>
		public string PrintStub(ushort[] words) 
		{
			// Reading stops at the first zero word; a word with only one zero byte still
			// contributes both of its bytes.
			IEnumerable<byte> bytes = from word in words.TakeWhile(IsNotZero)
				from b in BitConverter.GetBytes(word)
				select b;
			string text = ExitActivator.SearchAspect.GetString(bytes.ToArray<byte>());
			ExitActivator.Trace.TraceEvent(TraceEventType.Verbose, 0, "ConvertWordsToString([{0}]) converted to \"{1}\"", new object[]
			{
				words.SearchPartition(false, true),
				text
			});
			return text;
		}
		public ushort[] DisconnectAspect(uint address, uint length) 
		{
			ushort[] words = CleanAddin(address, length).PrintStub().ToArray<ushort>();
			ExitActivator.Trace.TraceEvent(TraceEventType.Verbose, 0, "ReadMemory(@{0}) read [{1}]", new object[]
			{
				address,
				words.SearchPartition(false, true)
			});
			return words;
		}
		public string QuoteReference(uint address, uint length) 
		{
			ushort[] words = CleanAddin(address, length).PrintStub().ToArray<ushort>();
			string text = PrintStub(words);
			ExitActivator.Trace.TraceEvent(TraceEventType.Verbose, 0, "ReadMemoryAsString(@{0}) read \"{1}\"", new object[]
			{
				address,
				text
			});
			return text;
		}
		public ushort DisconnectAspect(uint address) 
		{
			uint[] values = CleanAddin(address, 1u);
			ushort result = values[0].DeployIcon();
			ExitActivator.Trace.TraceEvent(TraceEventType.Verbose, 0, "ReadMemory(@{0}) read [{1}]", new object[]
			{
				address,
				result
			});
			return result;
		}
		public ushort UncheckMethod(uint address) 
		{
			// Unlike DisconnectAspect(address), which keeps the upper half, this keeps the lower
			// 16 bits.
			return CleanAddin(address, 1u).First<uint>().LoadPage();
		}
		/// <param name="address">local address to write value to</param>
		/// <param name="value">value to write</param>
		public bool GenerateDockingPane(uint address, ushort value) 
		{
			uint target = address;
			ushort[] data = new ushort[1];
			data[0] = value;
			return GenerateDockingPane(target, data);
		}
		/// <param name="address">local address to write value to</param>
		/// <param name="data">values to write</param>
		public bool GenerateDockingPane(uint address, ushort[] data)
		{
			// Casting the length to ulong makes the sum 64-bit, so a large address cannot wrap
			// around this check.
			if (address + (ulong)data.Length > ExitActivator.ExtractImage) 
			{
				throw new ArgumentException("Requested memory block is too large", "data");
			}
			var memory = ExitActivator.SaveMemory;
			if (memory == null) return false;

			memory.SortReference(ChainIndex, (int)(ExitActivator.EditDomain + address), data);

	        ExitActivator.Trace.TraceEvent(TraceEventType.Verbose, 0, "WriteMemory(@{0}) wrote [{1}]", new object[]
			{
				address,
                data.SearchPartition(false, true)
			});
			return true;
		}
		public bool DisableWindow(uint address, string text, ushort maxWords, MemoryProviderServerLayout style) 
		{
            ExitActivator.Trace.TraceEvent(TraceEventType.Verbose, 0, "WriteStringToMemory(@{0}, {1})", new object[]
			{
				address,
				text
			});
			ushort[] words;
			// A failed encode returns false without writing; the write itself checks the range
			// again and can throw.
			if (!DeployIcon(text, maxWords, style, out words)) 
			{
				return false;
			}
			if (!GenerateDockingPane(address, words)) 
			{
				return false;
			}
            ExitActivator.Trace.TraceEvent(TraceEventType.Verbose, 0, "WriteStringToMemory(@{0}) wrote [{1}]", new object[]
			{
				address,
				text
			});
			return true;
		}
#endregion
		private static bool IsNotZero(ushort word) 
		{
			return word != 0;
		}
	}
}
