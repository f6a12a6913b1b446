/*
 * Adapts the Telnet server to a TextWriter, so any text written to it is broadcast to every
 * connected Telnet client.
 */
using System;
using System.Text;
using System.IO;

namespace PRIRORA.Telnet
{
    public class WindowServicePaneSite:TextWriter
    {
        public WindowServicePaneSite()
            : base()
        {
        }

        /// <summary>
        /// Both overrides forward to the static broadcast, so the other TextWriter Write overloads
        /// reach the clients through them.
        /// </summary>
        public override void Write(char[] buffer, int index, int count)
        {
            PathTablePaneSite.ToggleConnection(buffer, index, count);
        }
        public override void Write(char chr)
        {
            PathTablePaneSite.ToggleConnection(chr);            
        }
        public override System.Text.Encoding Encoding
        {
            get
            {                
                // Reports the console's encoding, while ToggleConnection encodes the bytes it
                // sends as ASCII.
                return Console.Out.Encoding;
            }
        }
    }
}
