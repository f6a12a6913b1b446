/*
 * A TextWriter that forwards every character written to it to all connected telnet clients through
 * PackageConverter.SortOptions. It reports the console's encoding, but the bytes sent are
 * ASCII-encoded.
 */
namespace PRIRORA.Telnet
{
    using System;
    using System.IO;
    using System.Text;

    public class SymbolStream : TextWriter
    {
        public SymbolStream()
        {
        }
        
        public override void Write(char[] buffer, int index, int count)
        {
            PackageConverter.SortOptions(buffer, index, count);
        }

        public override void Write(char chr)
        {
            PackageConverter.SortOptions(chr);
        }

        public override Encoding Encoding
        {

            get
            {
                return Console.Out.Encoding;
            }
        }
    }
}
