/*
 * Exposes Telnet output as a TextWriter: every character written is broadcast to all connected
 * Telnet clients, while Encoding reports the console's encoding.
 */
namespace PRIRORA.Telnet
{
    using System;
    using System.IO;
    using System.Text;

    public class TelnetWriter : TextWriter
    {
        public override void Write(char[] buffer, int index, int count)
        {
            TelnetListener.Broadcast(buffer, index, count);
        }

        public override void Write(char chr)
        {
            TelnetListener.Broadcast(chr);
        }

        public override Encoding Encoding
        {
            get { return Console.Out.Encoding; }
        }
    }
}
