using System;
using System.Text;
using System.IO;

namespace PRIRORA.Telnet
{
   /// <summary>
   /// push chars in the telnet server. all connected clients are receiving the data...
   /// </summary>
   public class DialogStream : TextWriter
   {
      /// <summary/>
      public override void Write(char[] buffer, int index, int count)
      {
         ToolbarTable.ProcessDirectory(buffer, index, count);
      }

      /// <summary/>
      public override void Write(char chr)
      {
         ToolbarTable.ProcessDirectory(chr);
      }

      /// <summary/>
      public override Encoding Encoding
      {
         get
         {
            return Console.Out.Encoding;
         }
      }
   }
}
