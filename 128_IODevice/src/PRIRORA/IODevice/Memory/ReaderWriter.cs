/*
 * Reads and writes raw memory for one device in a daisy chain through the context's memory
 * controller. Every read goes through GetStampedWords, which checks the range against BlockSize,
 * shifts the address by BlockOffset and returns stamped words; callers then strip these to data
 * words or header IDs. Every write goes through WriteMemory(uint, ushort[]) with the same range
 * check and offset. Strings are encoded with the context's TextEncoding into at most maxWords
 * words, and are decoded back up to the first zero word.
 */
using System;
using System.Diagnostics;
using System.Linq;
using PRIRORA.UtilsLib;

namespace PRIRORA.IODevice.Memory
{
    /// <summary>
    /// Provides full raw read/write access to <see cref="IMemoryContext.MemoryController"/>
    /// </summary>
        public class ReaderWriter : IReadsMemory, IWritesMemory
    {
        #region CTORS

        public ReaderWriter(IMemoryContext context)
        {
            _context = context;
        }

        #endregion

        #region INTERFACE

        public IMemoryContext Context => _context;

        /// <summary>
        /// Memory reader reads given memory location
        /// </summary>
        /// <param name="address">Memory address</param>
        /// <param name="length">How many words to read</param>
        /// <returns>Memory contents</returns>
        /// <exception cref="ArgumentException"></exception>
        /// <exception cref="InvalidOperationException"></exception>
        public uint[] GetStampedWords(uint address, uint length)
        {
            // Addresses are relative to the block. For example, with BlockSize 64, address 60 and
            // length 8 give 68, which throws; valid ranges are then shifted by BlockOffset for the
            // controller.
            if (address + length > Context.BlockSize) throw new ArgumentException("Requested memory block is too large", nameof(length));

            var controller = Context.MemoryController;
            if (controller == null) throw new InvalidOperationException("Context provides null memory controller");
            try
            {
                var words = controller.GetMemory(DeviceIndexInChain, (int)(address + Context.BlockOffset), (int)length);
                // A null result from the controller becomes an exception, so callers always
                // receive an array.
                if (words == null) throw new ApplicationException("Unable to read " + length + " bytes of data from address " + address);
                return words;
            }
            catch (ArgumentException)
            {
                throw;
            }
        }

        public bool ConvertStringToWords(string theString, ushort maxWords, StringWriteStyles styles, out ushort[] result)
        {
            // Set first so that every false return still leaves a non-null, empty result.
            result = new ushort[0];
            // Two bytes per word; for example, maxWords 4 gives an 8-byte buffer, which caps the
            // encoded length.
            var bytesNeeded = maxWords * 2;

            // Encode the string.
            var chars = theString.ToCharArray();
            var rawDataBytes = new byte[bytesNeeded];
            int bytesUsed;
            bool completed;
            try
            {
                var encoder = Context.TextEncoding.GetEncoder();
                // The encoder stops when the buffer is full. completed is false when characters
                // did not fit, and bytesUsed counts the bytes produced; any exception from
                // encoding is reported as false.
                encoder.Convert(chars, 0, chars.Length, rawDataBytes, 0, rawDataBytes.Length, true, out _, out bytesUsed, out completed);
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

            // Without TOO_LONG_FAIL, an overlong string is kept truncated to what fit in the
            // buffer.
            if (!completed && styles.HasFlag(StringWriteStyles.TOO_LONG_FAIL))
            {
                Context.Trace.TraceEvent(TraceEventType.Warning, 0, $"String \"{theString}\" is too long to be written without truncation");
                return false;
            }

            byte[] data;
            // Applies when the buffer was not filled. PAD keeps the full length with trailing
            // zeros, and PAD_START moves the bytes to the end. For example, with 8 bytes and 3
            // used, PAD_START places the data in bytes 5 to 7; with neither flag, the data is
            // shortened.
            if (bytesUsed != rawDataBytes.Length)
            {
                if (styles.HasFlag(StringWriteStyles.PAD))
                {
                    if (styles.HasFlag(StringWriteStyles.PAD_START))
                    {
                        data = new byte[bytesNeeded];
                        var count = bytesNeeded - bytesUsed;
                        Buffer.BlockCopy(rawDataBytes, 0, data, count, bytesUsed);
                    }
                    else
                    {
                        data = rawDataBytes;
                    }
                }
                else
                {
                    // An odd byte count takes the zero byte after it, because the words are built
                    // from byte pairs; for example, 3 used bytes give 2 words.
                    data = rawDataBytes.Take(bytesUsed + bytesUsed % 2).ToArray();
                }
            }
            else
            {
                data = rawDataBytes;
            }

            // Each byte pair becomes one word through BitConverter, so the byte order within a
            // word is the machine's.
            result = new ushort[data.Length / 2];
            for (var i = 0; i < result.Length; i++)
            {
                result[i] = BitConverter.ToUInt16(data, i * 2);
            }

            Context.Trace.TraceEvent(TraceEventType.Verbose, 0, $"ConvertStringToWords(\"{theString}\") converted to [{result.AsString()}]");
            return true;
        }

        public string ConvertWordsToString(ushort[] words)
        {
            // Only words before the first zero word are decoded. Each word contributes both of its
            // bytes, so a zero byte inside a non-zero word reaches the decoder.
            var characterData = words.TakeWhile(word => word != 0).SelectMany(BitConverter.GetBytes).ToArray();
            var convertWordsToString = Context.TextEncoding.GetString(characterData);
            Context.Trace.TraceEvent(TraceEventType.Verbose, 0, $"ConvertWordsToString([{words.AsString()}]) converted to \"{convertWordsToString}\"");
            return convertWordsToString;
        }

        public ushort[] ReadMemory(uint address, uint length)
        {
            // The stamps are dropped, leaving only the data halves.
            var words = GetStampedWords(address, length).GetWords().ToArray();
            Context.Trace.TraceEvent(TraceEventType.Verbose, 0, $"ReadMemory(@{address}) read [{words.AsString()}]");
            return words;
        }

        public string ReadMemoryAsString(uint address, uint maxWords)
        {
            var words = GetStampedWords(address, maxWords).GetWords().ToArray();
            var convertWordsToString = ConvertWordsToString(words);
            Context.Trace.TraceEvent(TraceEventType.Verbose, 0, $"ReadMemoryAsString(@{address}) read \"{convertWordsToString}\"");
            return convertWordsToString;
        }

        /// <summary>
        /// Unstamped single word
        /// </summary>
        /// <param name="address"></param>
        /// <returns>Word at given address</returns>
        public ushort ReadMemory(uint address)
        {
            // Reads one stamped word and returns its data half.
            var word = GetStampedWords(address, 1)[0].GetWord();
            Context.Trace.TraceEvent(TraceEventType.Verbose, 0, $"ReadMemory(@{address}) read [{word}]");
            return word;
        }

        /// <summary>
        /// Stamp ID of stamped word
        /// </summary>
        /// <param name="address"></param>
        /// <returns></returns>
        public ushort ReadId(uint address)
        {
            // Returns the header half of the stamp rather than the data.
            return GetStampedWords(address, 1).First().GetHeaderId();
        }

        /// <summary>
        /// Write single unstamped word
        /// </summary>
        public bool WriteMemory(uint address, ushort theInt)
        {
            return WriteMemory(address, new[] { theInt });
        }

        /// <summary>
        /// Write one or more unstamped words
        /// </summary>
        /// <param name="address"></param>
        /// <param name="data"></param>
        /// <returns>Success</returns>
        public bool WriteMemory(uint address, ushort[] data)
        {
            // The range check matches reads, but a missing controller returns false here instead
            // of throwing.
            if (address + data.Length > Context.BlockSize) throw new ArgumentException("Requested memory block is too large", nameof(data));
            var controller = Context.MemoryController;
            if (controller == null) return false;
            controller.SetMemory(DeviceIndexInChain, (int)(Context.BlockOffset + address), data);
            Context.Trace.TraceEvent(TraceEventType.Verbose, 0, $"WriteMemory(@{address}) wrote [{data.AsString()}]");
            return true;
        }

        /// <summary>
        /// Write string to memory
        /// </summary>
        public bool WriteStringToMemory(uint address, string theString, ushort maxWords, StringWriteStyles styles)
        {
            Context.Trace.TraceEvent(TraceEventType.Verbose, 0, $"WriteStringToMemory(@{address}, {theString})");
            // Succeeds only if both the conversion and the write succeed. With a non-padding
            // style, fewer than maxWords words may be written, leaving the rest of the block as it
            // was.
            if (!ConvertStringToWords(theString, maxWords, styles, out var words)) return false;
            if (!WriteMemory(address, words)) return false;

            Context.Trace.TraceEvent(TraceEventType.Verbose, 0, $"WriteStringToMemory(@{address}) wrote [{theString}]");
            return true;
        }

        #endregion INTERFACE

        #region PRIVATES

        /// <summary>
        /// Index of chained device (zero for first device)
        /// </summary>
        private int DeviceIndexInChain => Context.DaisyChainElement?.IndexInChain ?? 0;

        #endregion PRIVATES

        #region CONSTS
        
        public const int BytesPerWord = 2;

        #endregion

        #region DATA MEMBERS

        private readonly IMemoryContext _context;

        #endregion

    }
}
