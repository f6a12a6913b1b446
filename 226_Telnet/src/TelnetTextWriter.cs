/*
 * Routes TextWriter output to all connected Telnet clients: both overridden Write methods forward
 * to TelnetListener's static Write, and the other TextWriter overloads reach them through the base
 * class.
 */
using System;
using System.IO;
using System.Text;

namespace PRIRORA.Telnet
{
    public class TelnetTextWriter : TextWriter
    {
        public TelnetTextWriter()
            : base()
        {
        }

        public override void Write(char[] buffer, int index, int count)
        {
            TelnetListener.Write(buffer, index, count);
        }

        public override void Write(char chr)
        {
            TelnetListener.Write(chr);
        }

        public override Encoding Encoding{get { return Console.Out.Encoding; }}
    }
}
