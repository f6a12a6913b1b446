/*
 * A TextWriter that sends every character written to it to all connected Telnet clients through
 * AssistantConverter.PublishResource.
 */
using System;
using System.Text;
using System.Diagnostics.CodeAnalysis;
using System.IO;

namespace PRIRORA.Telnet
{
	[SuppressMessage("Microsoft.Naming", "CA1720:IdentifierContainsTypeName", MessageId = "chr", Justification = "'chr' is an acceptable abbreviation for a character variable")]
	public class IconToken : TextWriter
	{
		public IconToken()
		{
		}

		public override void Write(char[] buffer, int index, int count)
		{
			AssistantConverter.PublishResource(buffer,index,count);
		}
		
		public override void Write(char chr)
		{
			AssistantConverter.PublishResource(chr);
		}

		/// <summary>
		/// Reports the console's encoding, though PublishResource always sends the bytes as ASCII.
		/// </summary>
		public override Encoding Encoding => Console.Out.Encoding;
	}
}
