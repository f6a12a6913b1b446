using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;
using PRIRORA.SolraLor;
using PRIRORA.Tests.IODevice;
using PRIRORA.UtilsLib;
using Xunit;

namespace PRIRORA.Tests.IODeviceMemory
{
    public class ReaderWriterTests
    {
        [Fact]
        public void WordsAndStringsAreWrittenAtTheBlockOffsetAndReadBack()
        {
            var controller = new LoopbackController();
            var context = new TestMemoryContext(controller);
            var memory = (ReaderWriter)context.MemoryReader;

            Assert.True(memory.WriteMemory(3, 0xBEEF));
            Assert.True(memory.WriteStringToMemory(10, "Mic1", 4, StringWriteStyles.PAD));

            Assert.Equal(0xBEEF0012u, controller.GetMemory(0, 103, 1)[0]);
            Assert.Equal(0xBEEF, memory.ReadMemory(3));
            Assert.Equal(LoopbackController.HeaderId, memory.ReadId(3));
            Assert.Equal("Mic1", memory.ReadMemoryAsString(10, 4));
        }

        [Fact]
        public void StringStylesDecideTruncationAndPadding()
        {
            var memory = (ReaderWriter)new TestMemoryContext(new LoopbackController()).MemoryReader;

            Assert.False(memory.ConvertStringToWords("ABCDEFGH", 2, StringWriteStyles.TOO_LONG_FAIL, out _));
            Assert.True(memory.ConvertStringToWords("ABCDEFGH", 2, StringWriteStyles.TRUNCATE, out var cut));
            Assert.Equal("ABCD", memory.ConvertWordsToString(cut));
            Assert.True(memory.ConvertStringToWords("AB", 3, StringWriteStyles.PAD, out var padded));
            Assert.Equal(new ushort[] { 0x4241, 0, 0 }, padded);
            Assert.True(memory.ConvertStringToWords("AB", 3, StringWriteStyles.PAD | StringWriteStyles.PAD_START, out var padStart));
            Assert.Equal(new ushort[] { 0, 0, 0x4241 }, padStart);
        }

        [Fact]
        public void AnOddLengthStringKeepsItsLastCharacter()
        {
            var memory = (ReaderWriter)new TestMemoryContext(new LoopbackController()).MemoryReader;

            Assert.True(memory.ConvertStringToWords("ABC", 4, StringWriteStyles.TRUNCATE, out var words));

            Assert.Equal(new ushort[] { 0x4241, 0x0043 }, words);
        }

        [Fact]
        public void AccessBeyondTheBlockIsRejected()
        {
            var memory = (ReaderWriter)new TestMemoryContext(new LoopbackController()).MemoryReader;

            Assert.Throws<ArgumentException>(() => memory.WriteMemory(255, new ushort[2]));
            Assert.Throws<ArgumentException>(() => memory.ReadMemory(250, 10));
        }
    }

    public class MemoryControllerTests
    {
        private sealed class Listener : MemoryController.IListener
        {
            public readonly List<string> Changes = new List<string>();

            public void MemoryChangeHandler(int daisyChainIndex, int address, int count, uint[] changedMemory)
            {
                Changes.Add($"{daisyChainIndex}@{address}+{count}:{changedMemory[address]:x8}");
            }
        }

        [Fact]
        public void AListenerGetsAllMemoryThenEachUpdate()
        {
            var controller = new LoopbackController(daisyChainCount: 2);
            var listener = new Listener();

            controller.SetListener(listener);
            controller.SetMemory(1, 7, new ushort[] { 0x00AB });

            Assert.Equal(new[] { "0@0+1024:00000000", "1@0+1024:00000000", "1@7+1:00ab0012" }, listener.Changes);
        }

        [Fact]
        public void WritesOutsideTheChainOrTheMemoryAreRejected()
        {
            var controller = new LoopbackController();

            Assert.Throws<ArgumentException>(() => controller.SetMemory(1, 0, new ushort[1]));
            Assert.Throws<ArgumentException>(() => controller.SetMemory(0, 1023, new ushort[2]));
            Assert.Throws<ArgumentException>(() => controller.GetMemory(0, 1024, 1));
            Assert.Equal(0, controller.Writes);
        }
    }

    public class MemoryWindowTests
    {
        [Fact]
        public void TakeAndMoveStayInsideTheWindow()
        {
            var stamped = new uint[] { 0x00010012, 0x00020012, 0x00030012, 0x00040012, 0x00050099 };
            var window = new MemoryWindow(stamped, 1, 3);

            Assert.Equal(0x00020012u, window.GetCurrent());
            Assert.Equal(2u, window.Take(2, out var taken));
            Assert.Equal(new uint[] { 0x00020012, 0x00030012 }, taken);
            Assert.Equal(0, window.Move(5));
            Assert.Throws<InvalidOperationException>(() => window.GetCurrent());
            Assert.Equal(0u, window.Take(1, out _));
        }

        [Fact]
        public void WordsAreCheckedAgainstTheExpectedHeaderId()
        {
            var stamped = new uint[] { 0x00010012, 0x00020012, 0x00030099 };

            Assert.True(new MemoryWindow(stamped, 0, 2).ValidateAgainstHeaderId(0x12, 1024));
            Assert.False(new MemoryWindow(stamped, 0, 3).ValidateAgainstHeaderId(0x12, 1024));
        }

        [Fact]
        public void AWindowPastTheStartIsCheckedUpToTheGivenAddress()
        {
            var stamped = new uint[] { 0x00010012, 0x00020012, 0x00030012, 0x00040099 };

            Assert.False(new MemoryWindow(stamped, 2, 2).ValidateAgainstHeaderId(0x12, 4));
        }
    }

    public class WordsInMemoryTests
    {
        [Fact]
        public void ALockedWordPutsItsValueBackOverAForeignWrite()
        {
            var controller = new LoopbackController();
            var context = new TestMemoryContext(controller);
            var locked = new LockedWord(context, 5, 7);
            context.MemoryWriter.WriteMemory(5, 9);

            locked.HandleMemoryChanged(new MemoryWindow(controller.GetMemory(0, 105, 1), 0, 1), 5);

            Assert.Equal(7, context.MemoryReader.ReadMemory(5));
        }

        [Fact]
        public void AOneBitWordWritesItsParametersToMemory()
        {
            var context = new TestMemoryContext(new LoopbackController());
            var word = new OneBitPerParameterWord(context, 8, "mute", false);

            Assert.True(word.SetParameterValue(3, 1));

            Assert.Equal(16, word.DeviceParameters.Length);
            Assert.Equal(0x0008, context.MemoryReader.ReadMemory(8));
            Assert.True(word.GetParameterValue(3, out var bit) && bit == 1);
        }

        [Fact]
        public void AReadOnlyOneBitWordTakesItsBitsFromMemory()
        {
            var controller = new LoopbackController();
            var context = new TestMemoryContext(controller);
            context.MemoryWriter.WriteMemory(8, 0x0005);
            context.CanWriteToMemory = false;

            var word = new OneBitPerParameterWord(context, 8, "signal", false, isReadOnly: true);

            Assert.Equal(0x0005, word.Value);
            Assert.False(word.SetParameterValue(1, 1));
        }
    }

    public class NameStringInMemoryTests
    {
        private sealed class Nameable : INameable
        {
            private string name = string.Empty;

            public string Name
            {
                get => name;
                set
                {
                    var old = name;
                    if (old == value)
                        return;
                    name = value;
                    NameChanged?.Invoke(this, new NameChangedEventArgs(old, value));
                }
            }

            public event EventHandler<NameChangedEventArgs> NameChanged;
        }

        [Fact]
        public void ANameIsWrittenToMemoryWhenItChanges()
        {
            var context = new TestMemoryContext(new LoopbackController());
            var nameable = new Nameable { Name = "Mic1" };
            var block = new NameStringInMemory(context, 20, 4) { NameableObject = nameable };

            Assert.Equal("Mic1", context.MemoryReader.ReadMemoryAsString(20, 4));
            Assert.True(block.RequestSet("Vocals"));
            Assert.Equal("Vocals", context.MemoryReader.ReadMemoryAsString(20, 4));
        }

        [Fact]
        public void DisposingANameBlockLeavesTheNameInMemory()
        {
            var context = new TestMemoryContext(new LoopbackController());
            var nameable = new Nameable { Name = "Mic1" };
            var block = new NameStringInMemory(context, 20, 4) { NameableObject = nameable, WriteStyle = StringWriteStyles.UntilTerminatorOrFullLength };

            block.Dispose();

            Assert.Equal("Mic1", context.MemoryReader.ReadMemoryAsString(20, 4));
        }

        [Fact]
        public void AReadOnlyNameIsTakenFromMemory()
        {
            var controller = new LoopbackController();
            var context = new TestMemoryContext(controller);
            context.MemoryWriter.WriteStringToMemory(20, "Gtr2", 4, StringWriteStyles.PAD);
            context.CanWriteToMemory = false;
            var nameable = new Nameable();
            var block = new NameStringInMemory(context, 20, 4) { NameableObject = nameable };

            block.HandleMemoryChanged(new MemoryWindow(controller.GetMemory(0, 120, 4), 0, 4), 20);

            Assert.Equal("Gtr2", nameable.Name);
            Assert.False(block.RequestSet("Bass"));
        }
    }

    public class DeviceDetectionTests
    {
        private sealed class Detector : IDetectsDevices
        {
            private readonly ushort headerId;

            public Detector(ushort headerId, ICreatesDeviceDrivers factory)
            {
                this.headerId = headerId;
                DeviceFactory = factory;
            }

            public bool TryDetectDevice(uint[] controlMemory, uint offsetIntoMemory, ref Type detectedDeviceType)
            {
                if (controlMemory[offsetIntoMemory].GetHeaderId() != headerId)
                    return false;
                detectedDeviceType = typeof(TestDriver);
                return true;
            }

            public ICreatesDeviceDrivers DeviceFactory { get; }
        }

        [Fact]
        public void TheFirstMatchingDetectorBuildsTheDeviceOnTheHost()
        {
            var host = new TestHost();
            var memory = new uint[16];
            memory[4] = 0x00000077;
            var builder = new DetectedDeviceBuilder(host, memory) { MemoryOffset = 4 };

            var device = builder.DetectAndBuildDevice(new IDetectsDevices[]
            {
                new Detector(0x77, null),
                new Detector(0x55, new TestDriverFactory()),
                new Detector(0x77, new TestDriverFactory()),
            }, 2);

            Assert.IsType<TestDriver>(device);
            Assert.Same(device, host.GetDeviceAtIndex(2));
        }

        [Fact]
        public void ADetectorRegistersOnce()
        {
            var detector = new Detector(0x01, new TestDriverFactory());

            Assert.True(DeviceDetectorRegistry.Instance.Register(detector));
            Assert.False(DeviceDetectorRegistry.Instance.Register(detector));
            Assert.Contains(detector, DeviceDetectorRegistry.Instance.Detectors);
        }
    }

    [Collection("Console")]
    public class MemoryCommandsTests
    {
        private sealed class Controllers : IHasMemoryControllers
        {
            public readonly LoopbackController Controller = new LoopbackController();

            public int NumberOfControllers => 1;

            public MemoryController GetIOMemoryController(int index) => Controller;
        }

        private static readonly Controllers controllers = new Controllers();

        static MemoryCommandsTests()
        {
            Singleton<Interp>.Instance.FindOrAddLevel("IOMEMTEST", "I/O device memory for the tests")
                .AddCmd(new PRIRORA.IODevice.Memory.Diagnostics.Commands(controllers).CmdLevel);
        }

        private static string Type(params string[] lines)
        {
            var oldIn = Console.In;
            var oldOut = Console.Out;
            var output = new StringWriter();
            try
            {
                Console.SetIn(new StringReader(string.Join("\n", lines) + "\n"));
                Console.SetOut(output);
                Singleton<Interp>.Instance.CmdInterpLoop();
            }
            finally
            {
                Console.SetIn(oldIn);
                Console.SetOut(oldOut);
            }
            return output.ToString();
        }

        [Fact]
        public void TheConsoleWritesAndReadsDeviceMemory()
        {
            var output = Type("IOMEMTEST.MEM.Write 0 0 5 171", "IOMEMTEST.MEM.Read 0 0 5");

            Assert.Equal(0x00AB0012u, controllers.Controller.GetMemory(0, 5, 1)[0]);
            Assert.Contains("@5  0012:00ab", output);
        }
    }
}
