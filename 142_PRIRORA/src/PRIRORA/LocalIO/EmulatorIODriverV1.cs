/*
 * Supplies the IO naming helper and the memory context that connects the IO layer to an engine
 * memory controller. IoNamer builds names card by card from the prefix list and writes them onto
 * the existing inputs and outputs of a collection. IOMemoryContext binds the IO memory controller
 * chosen by index to a ReaderWriter, with a fixed block size and offset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using PRIRORA.UtilsLib;

using PRIRORA.AudioEngineLib;
using PRIRORA.BulkIO;
using PRIRORA.ConsoleIO;
using PRIRORA.DspIO;
using PRIRORA.IOCard;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.LocalIO.Emulator;
using PRIRORA.RouterCard.Engine.Hardware;
using PRIRORA.Severity;

namespace PRIRORA.LocalIO
{
    abstract class IoNamer
    {
        int ioPerCard;
        int componentsPerIO;

        protected abstract string GetIoName(int index);

        protected IoNamer()
        {
        }

        public int IOPerCard
        {
            get { return ioPerCard; }
            set { ioPerCard = value; }
        }

        public int ComponentsPerIO
        {
            get { return componentsPerIO; }
            set { componentsPerIO = value; }
        }

        public void ApplyNames(DeviceIOCollection collection, bool withPrefix)
        {
            // Materialised once, so that inputs and outputs are each zipped against the same names
            // from the start. Zip stops at the shorter sequence, so any extra IOs keep their old
            // names and any extra names go unused.
            var names = GetNames(withPrefix).ToArray();
            var ioLists = new IEnumerable<DeviceIO>[] { collection.Inputs, collection.Outputs };

            var allIos = ioLists
                .Select(deviceIos => deviceIos.Select(deviceIo => deviceIo.NetIO))
                .SelectMany(ios => ios.Zip(names, (io, name) => new { io, name }));

            foreach (var i in allIos)
            {
                i.io.Name = i.name;
            }
        }

        public IEnumerable<string> GetNames(bool withPrefix)
        {
            // Card n covers the indices from n * IOPerCard to (n + 1) * IOPerCard - 1, so
            // GetIoName receives a global index: with IOPerCard set to 16, card 1 covers indices
            // 16 to 31.
            return Constants.IOCardNamePrefixes
                .SelectMany((prefix, card) =>
                    Enumerable.Range(card * IOPerCard, IOPerCard)
                        .Select(index => GetIoName(index))
                        .Select(name => withPrefix ? prefix + name : name));
        }
    }

    sealed class IOMemoryContext : PRIRORA.IODevice.Memory.IMemoryContext
    {
        readonly MemoryController memoryController; readonly ReaderWriter readerWriter;

        public IOMemoryContext(int index)
        {
            memoryController = Engine.GetIOMemoryController(index);

            // Created after the controller is assigned, so the context handed to it is already
            // fully set up.
            readerWriter = new ReaderWriter(this);
        }

        public static AudioEngine Engine { get { return AudioEngine.Instance; } }

        public ReaderWriter ReaderWriter { get { return readerWriter; } }

        public Encoding TextEncoding { get { return Encoding.Unicode; } }




        public uint BlockSize { get { return 1024; } }
        public uint BlockOffset { get { return 0; } }




        public MemoryController MemoryController { get { return memoryController; } }




        IDaisyChainable IMemoryContext.DaisyChainElement { get { return null; } }

        public SeverityTraceSource Trace { get { return InternalIODriver.Trace; } }
    }
}
