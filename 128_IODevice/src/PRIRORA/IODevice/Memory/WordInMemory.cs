/*
 * Base for registers one word long, whose subclasses map the word onto parameters through Value
 * and ProcessNewWordFromMemory. InitialiseMemory picks a direction from CanBeWrittenTo: it pushes
 * Value to memory for a writable block, or reads the word and hands it to ProcessNewWordFromMemory
 * otherwise. HandleMemoryChanged consumes exactly one word from the window and passes it to the
 * same subclass hook.
 */
using System;
using System.Linq;
using PRIRORA.IODevice.Parameter;
using PRIRORA.UtilsLib;

namespace PRIRORA.IODevice.Memory
{
    /// <summary>
    /// One word of memory containing <see cref="DeviceParameter">parameters</see>, the implementer decides how the parameters map onto the value of the register.
    /// </summary>
    public abstract class WordInMemory : BlockOfMemory
    {
        #region ABSTRACTS

        public abstract ushort Value { get; }

        protected internal WordInMemory(IContext context, uint localAddress) : base(context, localAddress)
        {
        }

        /// <summary>
        /// Receives each word read from memory so the subclass can update its parameters.
        /// </summary>
        protected abstract void ProcessNewWordFromMemory(ushort newWord);

        #endregion ABSTRACTS

        #region OVERRIDES
        public override ushort MaxWords => LengthInWords;


        /// <summary>
        /// The <see cref="DeviceParameter">parameters</see> contained within this block of memory
        /// </summary>
        public virtual DeviceParameter[] DeviceParameters => null;

        /// <summary>
        /// When no reader is available, the subclass state is left unchanged; a missing writer
        /// makes the writable path do nothing.
        /// </summary>
        protected virtual void InitialiseMemory()
        {
            if (CanBeWrittenTo)
            {
                MemoryWriter?.WriteMemory(LocalAddress, Value);
            }
            else
            {
                if (ReadValueFromMemory(out var value))
                {
                    ProcessNewWordFromMemory(value);
                }
            }
        }

        /// <summary>
        /// Returns false and 0 when no reader is available.
        /// </summary>
        public bool ReadValueFromMemory(out ushort value)
        {
            value = 0;
            var memoryReader = MemoryReader;
            if (memoryReader == null)
            {
                return false;
            }
            value = memoryReader.ReadMemory(LocalAddress);
            return true;
        }

        public sealed override ushort HandleMemoryChanged(MemoryWindow memoryWindow, uint localAddress)
        {
            // The localAddress argument is not used; the current window word is read, the window
            // advances by one, and 1 is returned as the count consumed.
            var newValue = memoryWindow.GetCurrent().GetWord();
            memoryWindow.Move(LengthInWords);
            ProcessNewWordFromMemory(newValue);
            return LengthInWords;
        }

        /// <summary>
        /// Returns false for a read-only block, a missing writer or a failed write.
        /// </summary>
        public bool WriteCurrentValueToMemory()
        {
            if (!CanBeWrittenTo)
            {
                return false;
            }
            var memoryWriter = MemoryWriter;
            if (memoryWriter == null || memoryWriter.WriteMemory(LocalAddress, Value) == false)
            {
                return false;
            }
            return true;
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    // The base implementation returns null, so by default nothing is disposed
                    // here.
                    DeviceParameters?.DisposeAll();
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        #endregion OVERRIDES

        #region INTERFACE

        /// <summary>
        /// Lists the positions of bits that differ, from 0 to 15; for example, 0x0005 and 0x0004
        /// give [0].
        /// </summary>
        public static int[] DiffByBitIndex(ushort firstWord, ushort secondWord) => Enumerable.Range(0, BitsPerWord).Where(bitIndex =>
        {
            var masked = 1 << bitIndex;
            return (firstWord & masked) != (secondWord & masked);
        }).ToArray();

        #endregion INTERFACE

        #region CONSTS

        /// <summary>
        /// Bytes per word
        /// </summary>
        public const int LengthInBytes = sizeof(ushort);

        /// <summary>
        /// Words mapped within one block of memory
        /// </summary>
        public const int LengthInWords = 1;

        /// <summary>
        /// Number of bits in one word of memory
        /// </summary>
        public const int BitsPerWord = 16;

        #endregion
    }
}
