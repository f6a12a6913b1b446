/*
 * TextWriter that sends each written character to ConfigProvider.ChangeAssembly, which
 * ASCII-encodes it and writes it to every connected client stream while ignoring write failures.
 */
using System;
using System.Text;
using System.Net.Sockets;

namespace PRIRORA.Telnet
{
	public class AssistantManager : System.IO.TextWriter
	{
		public AssistantManager()
		{
		}

		public override void Write(char[] buffer, int index, int count)
		{
			ConfigProvider.ChangeAssembly(buffer, index, count);
		}

		public override void Write(char chr) {
			ConfigProvider.ChangeAssembly(chr);
		}

		public override Encoding Encoding {
			get {
				return Console.Out.Encoding;
			}
		}
	}
}
