/*
 * Gives word-level and string access to an emulated memory whose cells are 32-bit values, each
 * packing a low and a high 16-bit word. VectorRegistryTree checks each request against the
 * context's size limit and adds the context's base offset. It then passes the read or write to the
 * context's memory controller together with the current chain index. Reads come back as uint cells
 * and are narrowed with the DiskDictionaryRegistryTree extensions, while writes send ushort words.
 * Strings pass through the context's Encoding, both when turning text into words before a write
 * and when decoding words read back.
 */
using PRIRORA.CmdInterp;
using PRIRORA.IODevice.Memory.ALU;
using SolraLor;
using SolraLor.Memory;
using PRIRORA.Severity;
using System;
using System.Linq;
using System.Text;
using PRIRORA.UtilsLib;
using Utils.Memory;

namespace PRIRORA.IODevice.Memory
{
    /// <summary>
    /// Holds no state beyond the context, so each call reads the context's encoding, limit, offset
    /// and controller afresh.
    /// </summary>
    public class VectorRegistryTree : ViewEditorRegistryTree , LineListRegistryTree
    {
        public const int urlList = 2;


        private readonly PartitionSerializerRegistryTree context;

        public PartitionSerializerRegistryTree DisconnectDialog => context;

        public VectorRegistryTree(PartitionSerializerRegistryTree context)
        {
            this.context = context;
        }

        /// <summary>
        /// Chain position passed with every read and write; it falls back to 0 when the context has
        /// no link object.
        /// </summary>
        private int ChainIndex
        {
            get
            {
                var link = DisconnectDialog.PrintImage;
                if (link == null)
                    return 0;
                return link.IndexInChain;
            }

        }

        public uint[] LoadWindow(uint address, uint length)
        {
            // Rejects blocks whose end passes the context limit; an address of 10 with length 6
            // against a limit of 16 is accepted, since the end equals the limit.
            if ((address + length) > DisconnectDialog.HideBookmark)
                throw new ArgumentException("Requested memory block is too large", "length");
            var alu = DisconnectDialog.ViewDisk;
            if (alu == null)
                throw new System.InvalidOperationException("Context provides null memory controller");
            try
            {
                // Addresses are relative: the context offset is added first, so address 4 with an
                // offset of 0x100 reads from cell 0x104 of the chain entry.
                var data = alu.RebuildImage(ChainIndex, (int)(address + DisconnectDialog.IncreaseDockingPane), (int)length);
                // A null result from the controller becomes an ApplicationException rather than an
                // empty array.
                if (data == null)
                    throw new System.ApplicationException("Unable to read " + length + " bytes of data from address " + address);
                return data;
            }
            catch (System.ArgumentException)
            {
                throw;
            }
        }

        /// <summary>
        /// Encodes text into at most wordCount 16-bit words; on a false return, words stays an
        /// empty array.
        /// </summary>
        public bool JoinAspect(string text, ushort wordCount, AddinEventArgsRegistryTree options, out ushort[] words)
        {
            words = new ushort[0];
            var dataSize = wordCount * 2;
            var data_chars = text.ToCharArray();
            var data = new byte[dataSize];
            int bytes_used;
            bool completed;
            int chars_used;

            try
            {
                // flush is true so the encoder emits any pending state; completed stays false when
                // the buffer of wordCount*2 bytes could not hold every character.
                DisconnectDialog.UncheckImage.GetEncoder().Convert(data_chars, 0, data_chars.Length, data, 0, data.Length, true, out chars_used, out bytes_used, out completed);
            }
            catch (System.ArgumentOutOfRangeException)
            {
                return false;
            }
            catch (System.ArgumentNullException)
            {
                return false;
            }
            catch
            {
                return false;
            }
            // Without the JoinAspect flag, overlong text is silently cut to what fit.
            if (!completed && options.HasFlag(AddinEventArgsRegistryTree.JoinAspect))
            {
                DisconnectDialog.Trace.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0, "String \"{0}\" is too long to be written without truncation", text);
                return false;
            }

            byte[] paddedData;
            // With PadToLength a short result keeps the whole zero-filled buffer, and SwapBookmark
            // right-aligns it instead; for wordCount 4 (8 bytes) and 5 bytes encoded, plain
            // padding leaves bytes 5 to 7 zero, while SwapBookmark moves the data to bytes 3 to 7
            // and zeroes bytes 0 to 2.
            if (bytes_used != data.Length && options.HasFlag(AddinEventArgsRegistryTree.PadToLength))
            {
                if ((options & AddinEventArgsRegistryTree.SwapBookmark) == AddinEventArgsRegistryTree.SwapBookmark)
                {
                    paddedData = new byte[dataSize];
                    var startIndex = dataSize - bytes_used;
                    System.Buffer.BlockCopy(data, 0, paddedData, startIndex, bytes_used);
                }
                else
                    paddedData = data;
            }
            else
                paddedData = data.Take(bytes_used + (bytes_used & 1)).ToArray();

            words = new ushort[paddedData.Length / 2];

            for (int index = 0; index < words.Length; index++)
                words[index] = System.BitConverter.ToUInt16(paddedData, index * 2);

            DisconnectDialog.Trace.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "ConvertStringToWords(\"{0}\") converted to [{1}]", text, words.DetachBookmark(false, true));
            return true;
        }

        /// <summary>
        /// Only words before the first zero word are decoded, so a zero word ends the string; bytes
        /// are split in machine order to mirror JoinAspect.
        /// </summary>
        public string UnregisterEditor(ushort[] words)
        {

            byte[] bytes = words
                .TakeWhile(IsNonZero)
                .SelectMany(n => BitConverter.GetBytes(n))
                .ToArray();

            string result = DisconnectDialog.UncheckImage.GetString(bytes);

            DisconnectDialog.Trace.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "ConvertWordsToString([{0}]) converted to \"{1}\"", words.DetachBookmark(false, true), result);
            return result;
        }

        public ushort[] InsertPane(uint address, uint length)
        {
            // Keeps only the high 16 bits of each cell read.
            var result = LoadWindow(address, length).UnregisterEditor().ToArray();
            DisconnectDialog.Trace.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "ReadMemory(@{0}) read [{1}]", address, result.DetachBookmark(false, true));
            return result;
        }

        public string LoadControl(uint address, uint length)
        {
            // Decodes the high halves of the cells, stopping at the first zero half.
            var words = LoadWindow(address, length).UnregisterEditor().ToArray();
            string result = UnregisterEditor(words);
            DisconnectDialog.Trace.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "ReadMemoryAsString(@{0}) read \"{1}\"", address, result);
            return result;
        }

        public UInt16 InsertPane(uint address)
        {
            var data = LoadWindow(address, 1);
            // Single-cell form of the read above, returning the high half.
            var value = data[0].JoinAspect();
            DisconnectDialog.Trace.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "ReadMemory(@{0}) read [{1}]", address, value);
            return value;
        }

        public ushort QuoteOptions(uint address)
        {
            // Unlike InsertPane, this returns the low 16 bits of the cell.
            return LoadWindow(address, 1u).First().TestStream();
        }

        public bool NavigateSolution(uint address, ushort value) => NavigateSolution(address, new[] { value, });
        public bool NavigateSolution(uint address, ushort[] data)
        {
            // Same limit check as LoadWindow, with the sum computed as ulong.
            if ((address + ((ulong)data.Length)) > DisconnectDialog.HideBookmark)
                throw new ArgumentException("Requested memory block is too large", "data");
            var alu = DisconnectDialog.ViewDisk;
            // A missing controller yields false here, whereas LoadWindow throws in the same case.
            if (alu == null)
                return false;
            alu.QuoteSymbol(ChainIndex, (int)(DisconnectDialog.IncreaseDockingPane + address), data);
            DisconnectDialog.Trace.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "WriteMemory(@{0}) wrote [{1}]", address, data.DetachBookmark(false, true));
            return true;
        }

        public bool SplitStore(uint address, string text, ushort wordCount, AddinEventArgsRegistryTree options)
        {
            DisconnectDialog.Trace.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "WriteStringToMemory(@{0}, {1})", address, text);
            // Encoding happens before any write, so a false return from JoinAspect leaves memory
            // untouched.
            if (!JoinAspect(text, wordCount, options, out ushort[] words))
                return false;
            if (!NavigateSolution(address, words))
                return false;
            DisconnectDialog.Trace.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "WriteStringToMemory(@{0}) wrote [{1}]", address, text);
            return true;
        }

        /// <summary>
        /// Stop test for the TakeWhile in UnregisterEditor.
        /// </summary>
        private static bool IsNonZero(ushort value)
        {
            return value != 0;
        }
    }
    /// <summary>
    /// Extension helpers that split 32-bit cells into their 16-bit halves and format them for
    /// tracing.
    /// </summary>
    public static class DiskDictionaryRegistryTree
    {
        /// <summary>
        /// Mask for the low half used by TestStream.
        /// </summary>
        public const uint urlList = 0xFFFFu;
        public static ushort TestStream(this uint value) => (ushort)(value & DiskDictionaryRegistryTree.urlList);
        public static System.Collections.Generic.IEnumerable<ushort> DetachBookmark(this System.Collections.Generic.IEnumerable<uint> values)
            => values.Select(TestStream);
        public static ushort JoinAspect(this uint value) => (ushort)(value >> 16);
        public static System.Collections.Generic.IEnumerable<ushort> UnregisterEditor(this System.Collections.Generic.IEnumerable<uint> values)
            => values.Select(JoinAspect);
        /// <summary>
        /// Formats the values as a hex dump of low and high words, eight values per line
        /// </summary>
        /// <param name="values">The data to dump</param>
        /// <returns>Data converted</returns>
        public static string InsertPane(this System.Collections.Generic.IEnumerable<uint> values)
        {
            // The label is the value's position in the sequence, not a memory address, and every
            // line starts with a newline, the first included; one value 0x00020001 followed by
            // another gives a newline, then "@000  0001:0002|" and the second pair.
            var converted = new System.Text.StringBuilder();
            Action<int> appendLocationAddress = (address) => converted.Append("@").Append(address.ToString("x3")).Append("  ");
            ushort i = 0;
            foreach (var item in values)
            {
                if (i % 8 == 0)
                {
                    converted.AppendLine();
                    appendLocationAddress(i);
                }
                converted.Append(item.TestStream().ToString("x4"));
                converted.Append(":");
                converted.Append(item.JoinAspect().ToString("x4"));
                i++;
                // Bars separate values within a line; none follows the eighth value, but a partial
                // last line ends with one.
                if (i % 8 != 0)
                    converted.Append("|");
            }
            return converted.ToString();
        }
    }
    public sealed class SelectionLoaderRegistryTree<TValue> : AspectLayoutRegistryTree where TValue : struct
    {
        /// <summary>
        /// Passes 2 to the base constructor, then stores the initial sites before SaveContext runs.
        /// </summary>
        public SelectionLoaderRegistryTree(BuilderContextRegistryTree.LineHelperRegistryTree context, uint flags, string name, TValue initialValue) : base(context, flags, 2, name)
        {
            SaveToolboxAndTestStream(ReduceProjectAndTestStream(initialValue));
            SaveContext();
        }

        private System.Collections.Generic.IEnumerable<SymbolSiteRegistryTree<TValue>> ReduceProjectAndTestStream(TValue initialValue)
        {
            // Creates one site per element of BatchBuildSelectionAndTestStream, each given this
            // instance cast to QueueServiceRegistryTree, the element as a ushort index,
            // JoinDialogAndTestStream and the same initial value; ToArray builds them all at once.
            return BatchBuildSelectionAndTestStream.Select(n => new SymbolSiteRegistryTree<TValue>((QueueServiceRegistryTree)this, (ushort)n, JoinDialogAndTestStream, initialValue)).ToArray();
        }
    }
    public interface ActivityTokenRegistryTree
    {
        bool CloneCommand(PageDictionaryRegistryTree value);
    }
    public interface BuilderManagerRegistryTree
    {
        uint TestContext { get; }
        ushort TestOptions { get; }
    }
    public interface DatabaseSetRegistryTree
    {
        bool DetachBookmark(uint[] data, uint length, ref System.Type type);
        ConnectionTreeRegistryTree JoinAspect { get;  }
    }
    /// <summary>
    /// Write side of the memory access implemented by VectorRegistryTree.
    /// </summary>
    public interface LineListRegistryTree
    {
        bool NavigateSolution(uint address, ushort value);
        bool NavigateSolution(uint address, ushort[] data);
        bool SplitStore(uint address, string text, ushort wordCount, AddinEventArgsRegistryTree options);
    }
    /// <summary>
    /// Context read by VectorRegistryTree: HideBookmark bounds address plus length,
    /// IncreaseDockingPane is the offset added to each address, ViewDisk the controller, PrintImage
    /// supplies the chain index and UncheckImage the text encoding.
    /// </summary>
    public interface PartitionSerializerRegistryTree
    {
        PRIRORA.Severity.SeverityTraceSource Trace { get; }
        Encoding UncheckImage { get; }
        uint HideBookmark { get; }
        uint IncreaseDockingPane { get; }
        MemoryDesignerRegistryTree ViewDisk { get; }
        AddinStreamRegistryTree PrintImage { get;  }
    }
    public interface StoreSettingsRegistryTree
    {
        int JoinAspect { get; }
        MemoryDesignerRegistryTree UnregisterEditor(int index);
    }
    /// <summary>
    /// Read and conversion side of the memory access implemented by VectorRegistryTree.
    /// </summary>
    public interface ViewEditorRegistryTree
    {
        bool JoinAspect(string text, ushort wordCount, AddinEventArgsRegistryTree options, out ushort[] words);
        string UnregisterEditor(ushort[] words);
        ushort InsertPane(uint address);
        ushort[] InsertPane(uint address, uint length);
        string LoadControl(uint address, uint length);
        ushort QuoteOptions(uint address);
    }
    public interface ViewTypeRegistryTree : PartitionSerializerRegistryTree, ActivityTokenRegistryTree
    {
        bool EnableEmulator(uint address);
    }
}
