using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using PRIRORA.CmdInterp;
using PRIRORA.Telnet;
using PRIRORA.TermMan;
using Xunit;

namespace PRIRORA.Tests.Telnet
{
    /// <summary>
    /// Starts the telnet server on a free port, connects to it on 127.0.0.1 as a telnet client would,
    /// types and reads. The server's state is static, so these tests run one at a time.
    /// </summary>
    [Collection("Console")]
    public class TelnetListenerTests : IDisposable
    {
        private const byte IAC = 255, WILL = 251, WONT = 252, DO = 253, DONT = 254;

        private readonly WriteableReader typed = new WriteableReader();
        private readonly List<TcpClient> clients = new List<TcpClient>();

        public void Dispose()
        {
            TelnetListener.SetReader(null);
            TelnetListener.StopServer();
            TelnetListener.RemoveAllClients();
            foreach (var client in clients) client.Close();
            // Lets the stopped listener thread finish before the next test starts another one.
            Thread.Sleep(300);
        }

        private static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        private int Start(int port)
        {
            new TelnetListener(port);
            TelnetListener.SetReader(typed);
            return port;
        }

        /// <summary>
        /// Connects once the listener thread is up and returns the stream after the server's greeting.
        /// </summary>
        private NetworkStream Connect(int port, out byte[] greeting)
        {
            var until = DateTime.UtcNow.AddSeconds(5);
            for (; ; )
            {
                var client = new TcpClient();
                try
                {
                    client.Connect(IPAddress.Loopback, port);
                    clients.Add(client);
                    var stream = client.GetStream();
                    stream.ReadTimeout = 5000;
                    greeting = ReadBytes(stream, 6);
                    return stream;
                }
                catch (SocketException)
                {
                    client.Close();
                    if (DateTime.UtcNow > until) throw;
                    Thread.Sleep(50);
                }
            }
        }

        private NetworkStream Connect(int port)
        {
            byte[] greeting;
            return Connect(port, out greeting);
        }

        private static byte[] ReadBytes(NetworkStream stream, int count)
        {
            var buffer = new byte[count];
            for (int got = 0; got < count; )
            {
                int n = stream.Read(buffer, got, count - got);
                if (n == 0) throw new EndOfStreamException();
                got += n;
            }
            return buffer;
        }

        private static string ReadUntil(NetworkStream stream, string text)
        {
            var seen = new StringBuilder();
            var buffer = new byte[256];
            while (!seen.ToString().Contains(text))
            {
                int n = stream.Read(buffer, 0, buffer.Length);
                if (n == 0) break;
                seen.Append(Encoding.ASCII.GetString(buffer, 0, n));
            }
            return seen.ToString();
        }

        private static void Send(NetworkStream stream, params byte[] bytes)
        {
            stream.Write(bytes, 0, bytes.Length);
        }

        private static void Type(NetworkStream stream, string keys)
        {
            Send(stream, Encoding.ASCII.GetBytes(keys));
        }

        /// <summary>
        /// The next line the server handed on, as the command interpreter reads it.
        /// </summary>
        private string TypedLine()
        {
            string line = null;
            var reader = new Thread(() => line = typed.ReadLine()) { IsBackground = true };
            reader.Start();
            Assert.True(reader.Join(5000), "no line reached the reader");
            return line;
        }

        [Fact]
        public void ATypedCommandRunsInTheInterpreterAndItsAnswerComesBack()
        {
            int port = Start(FreePort());
            var screen = new StringWriter();
            var console = new MultiWriter("Telnet test console", screen);
            console.AddWriter(new TelnetWriter());
            var interp = new Interp { RootPrompt = "TELTEST" };
            interp.SetWriter(console);
            interp.AddCmd(new Cmd("ANSWER", "Prints the answer", () => Console.WriteLine("forty-two")));
            var oldIn = Console.In;
            var oldOut = Console.Out;
            Console.SetIn(typed);
            Console.SetOut(console);
            var loop = new Thread(() => interp.CmdInterpLoop()) { IsBackground = true };
            try
            {
                loop.Start();
                var stream = Connect(port);

                Type(stream, "answer\r\n");
                var seen = ReadUntil(stream, "forty-two");

                Assert.Contains("forty-two", seen);
                Assert.Contains("forty-two", screen.ToString());
            }
            finally
            {
                interp.ExitCmdInterpLoop();
                typed.Push('\r');
                typed.Push('\n');
                loop.Join(5000);
                Console.SetIn(oldIn);
                Console.SetOut(oldOut);
            }
        }

        [Fact]
        public void TheServerAsksForCharModeAndEchoAndAnswersOptionsItselfWithoutPassingThemOn()
        {
            int port = Start(FreePort());
            byte[] greeting;
            var stream = Connect(port, out greeting);

            Assert.Equal(new byte[] { IAC, DONT, 34, IAC, DO, 1 }, greeting);
            Send(stream, IAC, WILL, 3);
            Assert.Equal(new byte[] { IAC, DO, 3 }, ReadBytes(stream, 3));
            Send(stream, IAC, DO, 3);
            Assert.Equal(new byte[] { IAC, WILL, 3 }, ReadBytes(stream, 3));
            Send(stream, IAC, WONT, 1);
            Send(stream, IAC, DO, 24);
            Assert.Equal(new byte[] { IAC, WONT, 24 }, ReadBytes(stream, 3));
            Send(stream, IAC, WILL, 24);
            Assert.Equal(new byte[] { IAC, DONT, 24 }, ReadBytes(stream, 3));

            Type(stream, "x\r\n");
            Assert.Equal("x", TypedLine());
        }

        [Fact]
        public void LinesAreEditedBeforeTheyAreHandedOn()
        {
            int port = Start(FreePort());
            var stream = Connect(port);

            Type(stream, "ab\x7f" + "c\t d\x1b[Ce\r\n");
            Type(stream, "f\b\bg\r\0");

            Assert.Equal("ac de", TypedLine());
            Assert.Equal("g", TypedLine());
        }

        [Fact]
        public void TheUpArrowRecallsEarlierLines()
        {
            int port = Start(FreePort());
            var stream = Connect(port);

            Type(stream, "one\r\ntwo\r\n");
            Type(stream, "\x1b[A\x1b[A\r\n");

            Assert.Equal("one", TypedLine());
            Assert.Equal("two", TypedLine());
            Assert.Equal("one", TypedLine());
        }

        [Fact]
        public void TheDownArrowAfterTwoUpArrowsRecallsTheNewerLine()
        {
            int port = Start(FreePort());
            var stream = Connect(port);

            Type(stream, "one\r\ntwo\r\nthree\r\n");
            Type(stream, "\x1b[A\x1b[A\x1b[B\r\n");

            Assert.Equal("one", TypedLine());
            Assert.Equal("two", TypedLine());
            Assert.Equal("three", TypedLine());
            Assert.Equal("three", TypedLine());
        }

        [Fact]
        public void AnOptionCommandBegunByOneClientDoesNotSwallowAnotherClientsTyping()
        {
            int port = Start(FreePort());
            var first = Connect(port);
            var second = Connect(port);

            Send(first, IAC);
            Thread.Sleep(300);
            Type(second, "x\r\n");

            Assert.Equal("x", TypedLine());
        }

        [Fact]
        public void TextWrittenToTheTelnetWriterReachesEveryClientStillConnected()
        {
            int port = Start(FreePort());
            var first = Connect(port);
            var second = Connect(port);
            var writer = new TelnetWriter();

            writer.Write("hello all");
            Assert.Contains("hello all", ReadUntil(first, "hello all"));
            Assert.Contains("hello all", ReadUntil(second, "hello all"));

            clients[0].Close();
            Thread.Sleep(200);
            writer.Write("still here");
            Assert.Contains("still here", ReadUntil(second, "still here"));
        }

        [Fact]
        public void StoppingClosesTheClientsAndTakesNoMoreConnections()
        {
            int port = Start(FreePort());
            var stream = Connect(port);

            TelnetListener.StopServer();
            TelnetListener.RemoveAllClients();

            Assert.Equal(0, stream.Read(new byte[16], 0, 16));
            Thread.Sleep(300);
            var late = new TcpClient();
            Assert.Throws<SocketException>(() => late.Connect(IPAddress.Loopback, port));
            late.Close();
        }

        [Fact]
        public void ABusyPortMakesTheListenerTakeTheNextOne()
        {
            TcpListener blocker;
            int port;
            for (; ; )
            {
                blocker = new TcpListener(IPAddress.Any, 0);
                blocker.Start();
                port = ((IPEndPoint)blocker.LocalEndpoint).Port;
                var next = new TcpListener(IPAddress.Any, port + 1);
                try
                {
                    next.Start();
                    next.Stop();
                    break;
                }
                catch (SocketException)
                {
                    blocker.Stop();
                }
            }
            try
            {
                Start(port);
                byte[] greeting;
                Connect(port + 1, out greeting);

                Assert.Equal(new byte[] { IAC, DONT, 34, IAC, DO, 1 }, greeting);
            }
            finally
            {
                blocker.Stop();
            }
        }
    }
}
