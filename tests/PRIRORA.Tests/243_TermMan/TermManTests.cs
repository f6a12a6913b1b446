using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using PRIRORA.TermMan;
using Xunit;

namespace PRIRORA.Tests.TermMan
{
    [Collection("Console")]
    public class MultiWriterTests
    {
        /// <summary>
        /// A target that fails on its first write.
        /// </summary>
        private sealed class FailingOnceWriter : StringWriter
        {
            private bool failed;

            public override void Write(char[] buffer, int index, int count)
            {
                if (!failed)
                {
                    failed = true;
                    throw new IOException("target gone");
                }
                base.Write(buffer, index, count);
            }
        }

        /// <summary>
        /// A target whose writes wait until it is let go.
        /// </summary>
        private sealed class BlockingWriter : StringWriter
        {
            public readonly ManualResetEvent Go = new ManualResetEvent(false);

            public override void Write(char[] buffer, int index, int count)
            {
                Go.WaitOne();
                base.Write(buffer, index, count);
            }
        }

        private static void Settle(MultiWriter writer)
        {
            Assert.True(writer.WaitForOutputToBeWritten(2000));
            Thread.Sleep(50);
        }

        [Fact]
        public void EveryTargetGetsTheTextInTheOrderItWasWritten()
        {
            var screen = new StringWriter();
            var log = new StringWriter();
            var writer = new MultiWriter("tests", screen, log);

            writer.Write("first ");
            writer.WriteLine("second");
            Settle(writer);

            Assert.Equal("first second" + writer.NewLine, screen.ToString());
            Assert.Equal(screen.ToString(), log.ToString());
        }

        [Fact]
        public void TargetsCanBeAddedRemovedAndReplacedWhileWriting()
        {
            var screen = new StringWriter();
            var oldLog = new StringWriter();
            var newLog = new StringWriter();
            var telnet = new StringWriter();
            var writer = new MultiWriter("tests", screen, oldLog);

            writer.AddWriter(telnet);
            writer.Write("a");
            Settle(writer);
            writer.ReplaceWriter(oldLog, newLog);
            writer.ReplaceWriter(new StringWriter(), telnet);
            writer.RemoveWriter(telnet);
            writer.Write("b");
            Settle(writer);

            Assert.Equal("ab", screen.ToString());
            Assert.Equal("a", oldLog.ToString());
            Assert.Equal("b", newLog.ToString());
            Assert.Equal("a", telnet.ToString());
        }

        [Fact]
        public void WaitingForTheOutputGivesUpWhenATargetHoldsItBack()
        {
            var slow = new BlockingWriter();
            var writer = new MultiWriter("tests", slow);

            writer.Write("one");
            writer.Write("two");

            Assert.False(writer.WaitForOutputToBeWritten(300));
            slow.Go.Set();
            Assert.True(writer.WaitForOutputToBeWritten(2000));
        }

        [Fact]
        public void AChunkStillBeingWrittenIsWaitedFor()
        {
            var slow = new BlockingWriter();
            var writer = new MultiWriter("tests", slow);

            writer.Write("one");
            Thread.Sleep(200);

            Assert.False(writer.WaitForOutputToBeWritten(300));
            slow.Go.Set();
        }

        [Fact]
        public void TheTextGoesOutAsWrittenWhenTheCallerReusesItsArray()
        {
            var slow = new BlockingWriter();
            var writer = new MultiWriter("tests", slow);
            char[] chars = "one".ToCharArray();

            writer.Write(chars, 0, 3);
            "two".CopyTo(0, chars, 0, 3);
            slow.Go.Set();
            Settle(writer);

            Assert.Equal("one", slow.ToString());
        }

        [Fact]
        public void AFailingTargetIsTracedAndLaterTextStillGoesOut()
        {
            var traced = new StringWriter();
            var source = new TraceSource("Tests.MultiWriter", SourceLevels.All);
            source.Listeners.Clear();
            source.Listeners.Add(new TextWriterTraceListener(traced));
            var target = new FailingOnceWriter();
            var writer = new MultiWriter("tests", target);
            MultiWriter.SetTraceSource(source);
            try
            {
                writer.Write("lost");
                Settle(writer);
                writer.Write("kept");
                Settle(writer);
            }
            finally
            {
                MultiWriter.SetTraceSource(null);
            }

            Assert.Equal("kept", target.ToString());
            Assert.Contains("Unhandled exception: System.IO.IOException: target gone", traced.ToString());
        }

        [Fact]
        public void TheEncodingIsThatOfTheFirstTarget()
        {
            var writer = new MultiWriter("tests", new StreamWriter(new MemoryStream(), Encoding.Unicode), new StringWriter());

            Assert.Equal(Encoding.Unicode, writer.Encoding);
        }
    }

    public class ReaderTests
    {
        [Fact]
        public void AReaderWaitsForCharactersPushedFromAnotherThread()
        {
            var reader = new WriteableReader();

            Task<int> read = Task.Factory.StartNew(() => reader.Read(), TaskCreationOptions.LongRunning);
            Assert.False(read.Wait(100));
            reader.Push('x');
            reader.Push('y');

            Assert.True(read.Wait(2000));
            Assert.Equal('x', read.Result);
            Assert.Equal('y', reader.Peek());
            Assert.Equal('y', reader.Read());
        }

        [Fact]
        public void ALineWhoseLineFeedComesLaterIsReadWhole()
        {
            var reader = new WriteableReader();
            foreach (char c in "ok\r") reader.Push(c);

            Task<string> line = Task.Factory.StartNew(() => reader.ReadLine(), TaskCreationOptions.LongRunning);
            Thread.Sleep(100);
            foreach (char c in "\nnext\r\n") reader.Push(c);

            Assert.True(line.Wait(2000));
            Assert.Equal("ok", line.Result);
            Assert.Equal("next", reader.ReadLine());
        }

        [Fact]
        public void AMultiReaderMergesItsSourcesKeepingTheOrderOfEach()
        {
            var console = new WriteableReader();
            var telnet = new WriteableReader();
            var reader = new MultiReader(console, telnet);

            telnet.Push('t');
            console.Push('1');
            console.Push('2');
            console.Push('3');

            var read = new StringBuilder();
            for (int i = 0; i < 4; i++) read.Append((char)reader.Read());
            string merged = read.ToString();
            Assert.Equal(4, merged.Length);
            Assert.Contains("t", merged);
            Assert.Equal("123", merged.Replace("t", ""));
        }

        [Fact]
        public void ASourceAtItsEndAddsNothingAndTheOthersGoOn()
        {
            var telnet = new WriteableReader();
            var reader = new MultiReader(new StringReader(""), telnet);

            Thread.Sleep(200);
            telnet.Push('t');

            Assert.Equal('t', reader.Read());
            var next = Task.Run(() => reader.Read());
            Assert.False(next.Wait(300));
            telnet.Push('u');
            Assert.True(next.Wait(2000));
            Assert.Equal('u', next.Result);
        }

        [Fact]
        public void SourcesPushingAtOnceLoseNoCharacter()
        {
            for (int round = 0; round < 20; round++)
            {
                var reader = new MultiReader(new StringReader(new string('a', 120)), new StringReader(new string('b', 120)));

                var read = new StringBuilder();
                for (int i = 0; i < 240; i++) read.Append((char)reader.Read());
                string merged = read.ToString();
                Assert.Equal(120, merged.Replace("b", "").Length);
                Assert.Equal(120, merged.Replace("a", "").Length);
            }
        }

        [Fact]
        public void MoreCharactersThanTheRingHoldsWaitToBeRead()
        {
            var text = new StringBuilder();
            for (int i = 0; i < 1000; i++) text.Append((char)('a' + i % 26));
            var reader = new MultiReader(new StringReader(text.ToString()));

            Thread.Sleep(200);
            var read = new StringBuilder();
            for (int i = 0; i < text.Length; i++) read.Append((char)reader.Read());

            Assert.Equal(text.ToString(), read.ToString());
        }

        [Fact]
        public void APoolHandsBackTheLastReturnedItemOrANewOne()
        {
            var pool = new ObjectPool<StringBuilder>();
            var first = new StringBuilder();
            var second = new StringBuilder();

            pool.Return(first);
            pool.Return(second);

            Assert.Same(second, pool.Take());
            Assert.Same(first, pool.Take());
            Assert.NotNull(pool.Take());
        }
    }
}
