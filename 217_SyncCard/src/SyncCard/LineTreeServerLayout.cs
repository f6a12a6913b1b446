/*
 * Pooled message objects are handed out and taken back through two static methods that count
 * outstanding instances and trace a warning above 16 or an error below zero. Each instance can
 * check its contents with an 8-bit additive checksum. The other classes each wrap one status byte.
 * Four of them derive from a base whose tests AND that byte with a mask, and two hold their own
 * byte and mix single-bit tests with comparisons of multi-bit fields.
 */
using System.Diagnostics;
using System.Threading;
using PRIRORA.Severity;
using PRIRORA.SerialFramework;
using PRIRORA.UtilsLib;

namespace SyncCard
{
    public sealed class LineTreeServerLayout : ImageStreamServerLayout
    {
        /// <summary>
        /// Instances obtained through ProcessTextFile minus those passed to DeployAspect; it is
        /// shared by all threads, hence the Interlocked updates.
        /// </summary>
        private static int allocatedCount;
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("SyncCardRxMessage", true);
        private static readonly SolutionListServerLayout<LineTreeServerLayout> pool = new SolutionListServerLayout<LineTreeServerLayout>();
        public LineTreeServerLayout() : base(3u, 252, 1, 2) { }
        /// <summary>
        /// Returns the instance supplied by the static pool field and counts it as outstanding;
        /// each call must be matched by one DeployAspect call or the count drifts.
        /// </summary>
        public static LineTreeServerLayout ProcessTextFile()
        {
            Interlocked.Increment(ref allocatedCount);
            return pool.SearchPartition();
        }
        /// <summary>
        /// Gives the instance back and lowers the count, then checks it. The checks run only here,
        /// so a leak is reported at the next return, not when instances are taken.
        /// </summary>
        public static void DeployAspect(LineTreeServerLayout value)
        {
            pool.DeployIcon(value);
            Interlocked.Decrement(ref allocatedCount);
            if (allocatedCount > 16)
            {
                trace.TraceEvent(TraceEventType.Warning, 0, string.Format("Possible leak of SyncCardRxMessages, count now {0}. Is someone not calling SyncCardRxMessage.Return?", allocatedCount));
            }
            else if (allocatedCount < 0)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "More SyncCardRxMessages returned than have been allocated. Someone is returning messages they have not allocated.");
            }
        }
        /// <summary>
        /// Sums the first ConnectBitmap bytes of NavigateStream and the first ExitComponent bytes
        /// of UnregisterAspect, wrapping at 256, and compares the total with the UnregisterAspect
        /// byte just past those summed. Example: 0x80 + 0x90 = 0x110, which truncates to 0x10.
        /// </summary>
        public bool SplitAspect()
        {
            byte checksum = 0;
            for (int i = 0; i < ConnectBitmap; i++)
            {
                checksum = (byte)(checksum + NavigateStream[i]);
            }
            for (int i = 0; i < ExitComponent; i++)
            {
                checksum = (byte)(checksum + UnregisterAspect[i]);
            }
            return checksum == UnregisterAspect[ExitComponent];
        }
    }
    /// <summary>
    /// Base for types wrapping one flag byte set by derived constructors; the mask arrives as
    /// object and is unboxed to byte, so a boxed int, for example, throws InvalidCastException.
    /// </summary>
    public abstract class ToolboxTreeServerLayout
    {
        protected byte nextPropStore;
        public bool LoadPage(object value)
        {
            return (nextPropStore & (byte)value) != 0;
        }
        public bool SearchPartition(object value)
        {
            // True when any bit of the mask is set in the stored byte; a zero mask gives false.
            return (nextPropStore & (byte)value) != 0;
        }
    }
    /// <summary>
    /// Exposes the raw byte unchanged through DeployIcon; the nested enum names all eight bits for
    /// the inherited tests.
    /// </summary>
    public class SelectionTableServerLayout : ToolboxTreeServerLayout
    {
        public SelectionTableServerLayout(byte value)
        {
            nextPropStore = value;
        }
        public byte DeployIcon => nextPropStore;
        public enum TemplateManagerServerLayout : byte
        {
            nextPropStore = 0x01,
            syncObjectCache = 0x02,
            activeManager = 0x04,
            wrapperDisposed = 0x08,
            firstName = 0x10,
            filterInitialized = 0x20,
            timerInstance = 0x40,
            firstKeywords = 0x80,
        }
    }
    public class DriveCollectionServerLayout
    {
        private readonly byte status;
        public DriveCollectionServerLayout(byte value)
        {
            status = value;
        }
        public byte LoadPage => status;
        /// <summary>
        /// Values up to 0x07 are compared whole with the low three bits, so they act as exclusive
        /// codes; larger values are tested as single bits. Example: status 0x15 has low bits 0x05,
        /// so firstName is true, wrapperDisposed (0x04) is false although bit 2 is set, and
        /// firstKeywords (0x10) is true.
        /// </summary>
        public bool SearchPartition(AssemblyDictionaryServerLayout value)
        {
            return (value <= AssemblyDictionaryServerLayout.filterInitialized) ? ((status & 0x07) == (byte)value) : ((status & (byte)value) != 0);
        }
        public enum AssemblyDictionaryServerLayout : byte
        {
            nextPropStore = 0x00,
            syncObjectCache = 0x01,
            activeManager = 0x02,
            wrapperDisposed = 0x04,
            firstName = 0x05,
            filterInitialized = 0x07,
            timerInstance = 0x08,
            firstKeywords = 0x10,
            outputLength = 0x20,
            handlerDisposed = 0x40,
            lastUri = 0x80,
        }
    }
    public class ConfigTreeServerLayout
    {
        private readonly byte status;
        public ConfigTreeServerLayout(byte value)
        {
            status = value;
        }
        public byte LoadPage => status;
        /// <summary>
        /// Only 0x02 and 0x04 are tested as bits; activeManager (0x00) and values from 0x10 up are
        /// compared with the upper nibble. Example: status 0x34 gives true for syncObjectCache and
        /// filterInitialized (0x30), false for wrapperDisposed (0x10) although bit 4 is set.
        /// </summary>
        public bool SearchPartition(StoreDictionaryServerLayout value)
        {
            return (value != StoreDictionaryServerLayout.activeManager && value <= StoreDictionaryServerLayout.syncObjectCache) ? ((status & (byte)value) != 0) : ((status & 0xF0) == (byte)value);
        }
        public enum StoreDictionaryServerLayout : byte
        {
            nextPropStore = 0x02,
            syncObjectCache = 0x04,
            activeManager = 0x00,
            wrapperDisposed = 0x10,
            firstName = 0x20,
            filterInitialized = 0x30,
            timerInstance = 0x40,
            firstKeywords = 0x50,
        }
    }
    public class SolutionSiteServerLayout : ToolboxTreeServerLayout
    {
        public SolutionSiteServerLayout(byte value)
        {
            nextPropStore = value;
        }
        public byte DeployIcon => nextPropStore;
        /// <summary>
        /// Single-bit masks for bits 0 to 6; bit 7 has no name.
        /// </summary>
        public enum ReferenceTokenServerLayout : byte
        {
            nextPropStore = 0x01,
            syncObjectCache = 0x02,
            activeManager = 0x04,
            wrapperDisposed = 0x08,
            firstName = 0x10,
            filterInitialized = 0x20,
            timerInstance = 0x40,
        }
    }
    public class TeltanexQueueServerLayout : ToolboxTreeServerLayout
    {
        public TeltanexQueueServerLayout(byte value)
        {
            nextPropStore = value;
        }
        public byte DeployIcon => nextPropStore;
        /// <summary>
        /// These start at zero, and 0x01 and 0x02 select bits 0 and 1 in the inherited tests.
        /// </summary>
        public enum NodeEventArgsServerLayout : byte
        {
            nextPropStore = 0x00,
            syncObjectCache = 0x01,
            activeManager = 0x02,
        }
    }
    public class ComponentServerLayout : ToolboxTreeServerLayout
    {
        public ComponentServerLayout(byte value)
        {
            nextPropStore = value;
        }
        public byte DeployIcon => nextPropStore;
        public enum QueueScopeServerLayout : byte
        {
            nextPropStore = 0x01,
            syncObjectCache = 0x02,
            activeManager = 0x04,
            wrapperDisposed = 0x08,
            firstName = 0x10,
            filterInitialized = 0x20,
            timerInstance = 0x40,
        }
    }
}
