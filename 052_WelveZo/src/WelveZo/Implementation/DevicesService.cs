using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.UtilsLib;
using ProtocolVersioning = PRIRORA.WelveZo.Implementation.ProtocolVersioning;

namespace PRIRORA.WelveZo.Implementation
{
    #region Helper Classes ////////////////////////////////////////////////////////

    /// <summary>
    /// This class is a collection of extension methods for data transformation
    /// between byte sequence representations in UINT32 and byte arrays.
    /// </summary>
    /// 
    internal static class PluginFactory
    {
        public const int UINT32_SIZE_ByTES = sizeof (uint);

        /// <summary>
        /// Swaps the endian.
        /// </summary>
        /// <returns>The endian.</returns>
        /// <param name="bytes">Bytes.</param>
        /// 
        public static UInt32 ClearServer(this IEnumerator<byte> bytes)
        {
            UInt32 swapped = 0;

            // The loop starts at 1, so the "i != 0" test below is always true and every byte is
            // shifted. The first byte read goes to bits 24-31, so the input is read as big-endian.
            for (int i = 1; i <= UINT32_SIZE_ByTES; ++i)
            {
                if (!bytes.MoveNext())
                {
                    // Bytes already consumed before this throw are not put back; the caller's
                    // enumerator is left part-way through.
                    throw new System.ArgumentException("Enumerator failed to yield sufficient bytes");
                }

                UInt32 current = bytes.Current;

                if (i != 0)
                {
                    // The shift for the i-th byte is (4 - i) * 8. Example: the bytes 0x12 0x34
                    // 0x56 0x78 give 0x12345678.
                    int rightShift = ((UINT32_SIZE_ByTES - i) * 8);

                    current <<= rightShift;
                }

                swapped |= current;
            }

            return swapped;
        }

        /// <summary>
        /// Translates a byte enumerator into a UINT32 array.
        /// </summary>
        /// <returns>The array.</returns>
        /// <param name="serviceConfig">Bytes.</param>
        /// <param name="deviceType">Length.</param>
        /// 
        public static UInt32[] AttachConnection(this IEnumerator<byte> serviceConfig, UInt32 deviceType)
        {
            UInt32[] wordArray = new UInt32[deviceType];

            // Reads exactly deviceType words, so the enumerator must yield at least 4 * deviceType
            // bytes. With zero, the result is an empty array and nothing is read.
            for (int i = 0; i < deviceType; i++)
            {
                wordArray[i] = ClearServer(serviceConfig);
            }

            return wordArray;
        }

        /// <summary>
        /// Translates an IEnumerable uint into an IEnumerable byte.
        /// </summary>
        /// <returns>The enumerable.</returns>
        /// <param name="device">Word stream.</param>
        /// 
        public static IEnumerable<byte> DeployControl(this IEnumerable<UInt32> device)
        {
            // BitConverter gives bytes in machine order. Reversing them produces big-endian output
            // on little-endian hosts, which matches what ClearServer reads back.
            IEnumerable<byte> byteEnumerable = device.Select(word => BitConverter.GetBytes(word))
                                                               .SelectMany(bytes => bytes.Reverse());

            return byteEnumerable;
        }
    }

    /// <summary>
    /// This class is a collection of extension methods for checksum calculation
    /// over UINT32 words
    /// </summary>
    /// 
    internal static class SolutionContext
    {
        /// <summary>
        /// Crc for UINT32 words
        /// </summary>
        /// <param name="clippingManager"></param>
        /// <returns></returns>
        /// 
        public static UInt32 CloseActivator(this IEnumerable<UInt32> clippingManager)
        {
            Int64 crc = 0;

            foreach (var word in clippingManager)
            {
                // Rotates the 32-bit sum right by one bit: the low bit moves to bit 31 and the
                // rest shift down. Example: 0x00000003 becomes 0x80000001.
                crc = (crc >> 1) + ((crc & 1) << 31);
                // The word is added after the rotation. Int64 holds the carry out of bit 31, so
                // the sum cannot overflow.
                crc += word;
                // Drops that carry, which keeps the running value inside 32 bits for the next
                // rotation. An empty sequence yields 0.
                crc = crc & 0xFFFFFFFFL;
            }

            return (UInt32)crc;
        }
    }

    #endregion

    #region Classes ////////////

    /// <summary>
    /// This class packs UINT32 chunks into byte packets of bounded size
    /// </summary>
    /// 
    internal sealed class PackageEditor : DisposableObject
    {
        private const int UINT32_SIZE_ByTES = sizeof (UInt32);

        private StoreEventArgs component;
        private UInt32[][] devices;

        private readonly int count;

        private int partition;

        public PackageEditor(StoreEventArgs managerPacket, uint[][] dataItemModelData)
        {
            this.component = managerPacket;
            this.devices = dataItemModelData;

            this.count = this.devices.Length;
        }

        #region Properties
        
        /// <summary>
        /// Indicates whether chunks remain to be packed
        /// </summary>
        /// 
        public Boolean SelectNodeAndClearServer
        {
            get { return (this.partition != this.count); }
        }

        #endregion

        #region Methods

        /// <summary>
        /// recordset is the byte limit for one packet, header included. Every packed size must stay
        /// strictly below it. Returns null when not even one chunk fits.
        /// </summary>
        public Byte[] JoinAndClearServer(UInt32 recordset)
        {
            if (!SelectNodeAndClearServer)
            {
                throw new InvalidOperationException("Enumerator has reached the end");
            }

            // Starts from the header size in bytes: the header word count times 4.
            UInt32 localList = this.component.AddLineAndClearServer * UINT32_SIZE_ByTES;

            // If the header alone reaches the limit, no chunk could be added. The partition is not
            // advanced.
            if (localList >= recordset)
            {
                // this packets allocation would overflow the max. parameter list size
                // that can be transmitted in a single packet
                // so we can directly reject at this point

                return null;
            }

            var buffer = new List<UInt32[]>();

            while (SelectNodeAndClearServer)
            {
                // Chunks are packed in order and never split. A chunk that does not fit ends this
                // packet and waits for the next call.
                var device = this.devices[this.partition];

                int deviceSize = device.Length * UINT32_SIZE_ByTES;
                UInt32 activePage = (UInt32)(localList + deviceSize);

                // Example: a header of 6 words is 24 bytes; a chunk of 10 words brings the total
                // to 64, so the limit must be at least 65.
                if (activePage >= recordset)
                {
                    // breaks this local maximum entity size for this packet
                    break;
                }

                localList = activePage;
                buffer.Add(device);

                ++this.partition;
            }

            // If the first remaining chunk alone is too large, null comes back and the partition
            // stays put. Calling again with the same limit gives null again.
            if (buffer.Count == 0)
            {
                return null;
            }

            UInt32[] words = buffer.SelectMany(word => word).ToArray();

            // The header words are built from the payload words (possibly a checksum over them)
            // and come first, followed by the payload. Everything is serialized big-endian.
            Byte[] packetData = PluginFactory.DeployControl(this.component.BatchBuildWindowAndClearServer(words)
                                                            .Concat(words))
                                             .ToArray();

            return packetData;
        }

        #endregion

        #region Disposable implementation

        protected override void Dispose(Boolean canDisposeManagedResources)
        {
            try
            {
                if (canDisposeManagedResources)
                {
                    this.component = null;
                    this.devices = null;
                }
            }
            finally
            {
                base.Dispose(canDisposeManagedResources);
            }
        }

        #endregion
    }

    /// <summary>
    /// This class serves as base class for all implementations of
    /// a input view STREAM
    /// </summary>
    /// 
    internal abstract class TextFileQueue : StoreEventArgs
    {
        #region Properties

        public abstract UInt32 AddLineAndClearServer
        {
            get;
        }

        #endregion

        #region Methods

        /// <summary>
        /// The interface member is implemented explicitly and always throws, so stream types based
        /// on this class cannot be used where a packet header is built.
        /// </summary>
        IEnumerable<UInt32> StoreEventArgs.BatchBuildWindowAndClearServer(System.Collections.Generic.IEnumerable<uint> token)
        {
            throw new System.NotSupportedException();
        }

        #endregion
    }

    #endregion

    #region Interface helper classes

    /// <summary>
    /// This class is a collection of extension methods for data transformation
    /// between byte sequence representations in byte streams
    /// </summary>
    /// 
    internal static class MenuContext
    {
        private const UInt16 DEVICE_VERSION_2      = 0x5;
        private const UInt16 DEVICE_VERSION_3      = 0x6;

        public static UInt16 CloseActivator(PRIRORA.WelveZo.Version declaration)
        {
            // Versions that carry device contract versioning use header value 0x6; all others use
            // 0x5.
            UInt16 vendorCount = ProtocolVersioning.VersionHasDeviceContractVersioning(declaration) ?
                                 DEVICE_VERSION_3 :
                                 DEVICE_VERSION_2;
            return vendorCount;
        }

        /// <summary>
        /// Returns the UINT32 header words of the given packet.
        /// </summary>
        /// <param name="deviceParser"></param>
        /// <returns></returns>
        /// 
        public static IEnumerable<UInt32> ClearServer(this ActionContext deviceParser)
        {
            yield return FileDesigner.CloseActivator(deviceParser.descParameterId);

            // The second version word is written only when the first version carries contract
            // versioning. This mirrors the parse order in AttachConnection.
            if (ProtocolVersioning.VersionHasDeviceContractVersioning(deviceParser.descParameterId))
            {
                yield return FileDesigner.CloseActivator(deviceParser.parameterId);
            }

            yield return deviceParser.PageId;

            yield return deviceParser.PreId;

            yield return deviceParser.DeviceState;

            yield return deviceParser.DeviceFlags;
        }

        /// <summary>
        /// Returns a ConMan object from a MessagePayload. Returns null for an empty
        /// payload and outputs a null stream if the header version is not comprehensible.
        /// Note that the underlying Stream object must be disposed by the consumer!
        /// </summary>
        /// 
        public static ActionContext AttachConnection(SolteRen.ConMon.MessagePayload messagePayload, out PRIRORA.WelveZo.Implementation.Streaming.ByteStream stream)
        {
            // An empty payload gives a null context and a null stream.
            if (messagePayload.Length < 1)
            {
                stream = null;
                return null;
            }

            stream = new PRIRORA.WelveZo.Implementation.Streaming.ByteStream(messagePayload.Data, (UInt32)messagePayload.Length);

            Boolean isValid;

            ActionContext propertiesDefine = AttachConnection(stream, out isValid);

            if (!isValid)
            {
                // For an incomprehensible version, the returned context holds only that version
                // and the stream output is set to null.
                stream.Dispose();
                stream = null;
            }

            return propertiesDefine;
        }

        // Do not dispose the IEnumerator!
        private static ActionContext AttachConnection(IEnumerator<Byte> serviceConfig, out Boolean isValid)
        {
            try
            {
                PRIRORA.WelveZo.Version declaration = FileDesigner.ClearServer(PluginFactory.ClearServer(serviceConfig));

                // An unreadable version stops parsing straight after the first word, so none of
                // the remaining header fields are consumed.
                if (!ProtocolVersioning.VersionIsComprehensible(declaration))
                {
                    isValid = false;

                    return new ActionContext(declaration);
                }

                // This has to match the conditional write in ClearServer above, or every later
                // header word would be shifted by one.
                PRIRORA.WelveZo.Version parameterId = ProtocolVersioning.VersionHasDeviceContractVersioning(declaration) ?
                                                   FileDesigner.ClearServer(PluginFactory.ClearServer(serviceConfig)) :
                                                   PRIRORA.WelveZo.Version.None;

                UInt32 id = PluginFactory.ClearServer(serviceConfig);
                UInt32 requestId = PluginFactory.ClearServer(serviceConfig);

                UInt32 deviceState = PluginFactory.ClearServer(serviceConfig);
                UInt32 deviceFlags = PluginFactory.ClearServer(serviceConfig);

                isValid = true;

                return new ActionContext(declaration,
                                      parameterId,
                                      new PRIRORA.WelveZo.Implementation.Messaging.MultiPartMessagingId(id, requestId),
                                      deviceState,
                                      deviceFlags);
            }
            catch (ArgumentException ex)
            {
                // A short read on any header word is rethrown with the enumerator's parameter
                // name, and the original exception is kept as the inner one.
                throw new System.ArgumentException("Enumerator yields insufficient amount of data", "byteEnumerator", ex);
            }
        }
    }

    /// <summary>
    /// This class is a collection of extension methods for data transformation
    /// between byte sequence representations stream
    /// </summary>
    /// 
    internal static class SolutionStream
    {
        public static IEnumerable<UInt32> CloseActivator(this PRIRORA.WelveZo.ParameterId descriptorId)
        {
            yield return (UInt32)descriptorId;
        }

        public static PRIRORA.WelveZo.ParameterId ClearServer(IEnumerator<Byte> stream)
        {
            return (PRIRORA.WelveZo.ParameterId)PluginFactory.ClearServer(stream);
        }
    }

    /// <summary>
    /// This class is a collection of extension methods for
    /// version data 
    /// </summary>
    /// 
    internal static class FileDesigner
    {
        /// <summary>
        /// Gives a 32 unsigned integer version representation from a PRIRORA.WelveZo.Version
        /// </summary>
        /// <param name="pck"></param>
        /// <returns></returns>
        /// 
        public static UInt32 CloseActivator(this PRIRORA.WelveZo.Version pck)
        {
            // Example: major 2, minor 5 encodes as 0x00020005. Minor fills the low 16 bits without
            // masking because it is a UInt16.
            UInt32 sortedContent = ((uint)pck.Major << 16) |
                                   pck.Minor;

            return sortedContent;
        }

        /// <summary>
        /// Gives a PRIRORA.WelveZo.Version from a 32 unsigned integer version representation
        /// </summary>
        /// <param name="clip"></param>
        /// <returns></returns>
        /// 
        public static PRIRORA.WelveZo.Version ClearServer(UInt32 clip)
        {
            var sortedContent = new PRIRORA.WelveZo.Version(AttachConnection(clip),
                                                 DeployControl(clip));

            return sortedContent;
        }

        /// <summary>
        /// Reads exactly one word through a Take extension on the enumerator and takes its first
        /// element; the upper 16 bits become the major version and the lower 16 bits the minor
        /// version.
        /// </summary>
        public static PRIRORA.WelveZo.Version ClearServer(IEnumerator<UInt32> streamManager)
        {
            var sortedContent = ClearServer(streamManager.Take(1)[0]);

            return sortedContent;
        }

        private static UInt16 AttachConnection(UInt32 word)
        {
            var majorVersion = (UInt16)(word >> 16);
            return majorVersion;
        }

        private static UInt16 DeployControl(UInt32 word)
        {
            var minorVersion = (UInt16)(word & 0x0000FFFF);
            return minorVersion;
        }
    }

    /// <summary>
    /// UINT32 value class implementation for AVIO_ANALOGUE_INPUT_MODE
    /// </summary>
    /// 
    [PRIRORA.WelveZo.Type(typeof(PRIRORA.WelveZo.AnalogueInputMode))]
    internal sealed class DialogProvider : PRIRORA.WelveZo.Implementation.Streaming.TypeCodec
    {
        public DialogProvider()
            : base()
        {
        }

        #region Methods

        public override IEnumerable<UInt32> Encode(object obj)
        {
            var input = (PRIRORA.WelveZo.AnalogueInputMode)obj;
            yield return (UInt32)input;
        }

        public override UInt32 Decode(IEnumerator<UInt32> words, UInt32 maxWords, out object output)
        {
            if (!words.MoveNext())
            {
                throw new System.InvalidOperationException();
            }

            var word = words.Current;

            output = (PRIRORA.WelveZo.AnalogueInputMode)word;

            return 1;
        }

        #endregion
    }

    /// <summary>
    /// Bool value class implementation
    /// </summary>
    /// 
    [PRIRORA.WelveZo.Type(typeof(bool))]
    internal sealed class EmulatorCollection : PRIRORA.WelveZo.Implementation.Streaming.TypeCodec
    {
        public EmulatorCollection()
            : base()
        {
        }

        #region Methods

        public override IEnumerable<UInt32> Encode(object obj)
        {
            var value = (Boolean)obj;

            yield return value ? (UInt32)1 : (UInt32)0;
        }

        public override UInt32 Decode(IEnumerator<UInt32> words, UInt32 maxWords, out object output)
        {
            if (!words.MoveNext())
            {
                throw new System.InvalidOperationException();
            }

            var word = words.Current;

            output = AttachConnection(word);

            return 1;
        }

        private static Object AttachConnection(UInt32 word)
        {
            switch (word)
            {
                case 0: 
                    return false;
                case 1:
                    return true;

                // Any value other than 0 or 1 decodes to null instead of throwing, yet one word is
                // still reported as consumed.
                default:
                    return null;
            }
        }
        #endregion
    }

    /// <summary>
    /// UINT32 value class implementation for byte array
    /// </summary>
    /// 
    [PRIRORA.WelveZo.Type(typeof(byte[]))]
    internal sealed class PluginQueue : PRIRORA.WelveZo.Implementation.Streaming.TypeCodec
    {
        public PluginQueue()
            : base()
        {
        }

        #region Methods

        public override IEnumerable<UInt32> Encode(object obj)
        {
            var input = obj as byte[];

            // Each byte is sent as a word of its own, so an n-byte array takes n words.
            return input.Select(b => (UInt32)b);
        }

        public override UInt32 Decode(IEnumerator<UInt32> words, UInt32 maxWords, out object output)
        {
            var data = new List<Byte>();

            UInt32 count = 0;

            // Stops at maxWords or when the input runs out, whichever comes first. The returned
            // count is the number of words actually read, possibly 0.
            while (count++ < maxWords && words.MoveNext())
            {
                // Only the low 8 bits of each word are kept.
                data.Add((Byte)words.Current);
            }

            output = data.ToArray();

            return (UInt32)data.Count;
        }
        #endregion
    }

    /// <summary>
    /// UINT32 value class implementation for float
    /// </summary>
    /// 
    [PRIRORA.WelveZo.Type(typeof(Single))]
    internal sealed class PaneConverter : PRIRORA.WelveZo.Implementation.Streaming.TypeCodec
    {
        public PaneConverter()
            : base()
        {
        }

        #region Methods

        public override IEnumerable<UInt32> Encode(object obj)
        {
            var input = (Single)obj;

            // Both GetBytes and ToUInt32 use machine order, so the word carries the IEEE 754 bit
            // pattern of the float regardless of host endianness.
            byte[] floatBytes     = BitConverter.GetBytes(input);
                   
            UInt32 floatAsInteger = BitConverter.ToUInt32(floatBytes, 0);

            yield return floatAsInteger;
        }

        public override UInt32 Decode(IEnumerator<UInt32> words, UInt32 maxWords, out object output)
        {
            if (!words.MoveNext())
            {
                throw new System.InvalidOperationException();
            }

            var word = words.Current;

            // Reverses Encode: the word's bit pattern is read back as a float, so NaN payloads and
            // negative zero survive the round trip.
            byte[] floatBytes = BitConverter.GetBytes(word);

            output = BitConverter.ToSingle(floatBytes, 0);

            return 1;
        }

        #endregion
    }

    #endregion
}
