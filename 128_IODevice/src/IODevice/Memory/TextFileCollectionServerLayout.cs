/*
 * Extension helpers that split each 32-bit memory value into 16-bit halves: LoadPage masks the
 * lower half and DeployIcon shifts out the upper half, each with a sequence form. DisconnectAspect
 * builds a hex dump of eight values per line, starting with a line break.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace PRIRORA.IODevice.Memory
{
	public static class TextFileCollectionServerLayout 
	{
		public const uint nextPropStore = 65535u;
		public static ushort LoadPage(this uint value) 
		{
			return (ushort)(value & 65535u);
		}
		public static IEnumerable<ushort> SearchPartition(this IEnumerable<uint> values) 
		{
			return values.Select(LoadPage);
		}
		public static ushort DeployIcon(this uint value) 
		{
			return (ushort)(value >> 16);
		}
		public static IEnumerable<ushort> PrintStub(this IEnumerable<uint> values) 
		{
			return values.Select(DeployIcon);
		}
		public static string DisconnectAspect(this IEnumerable<uint> values) 
		{
			StringBuilder builder = new StringBuilder();
			Action<int> appendAddress = address => builder.Append("@").Append(address.ToString("x3")).Append("  ");
			ushort count = 0;
			foreach (uint value in values)
			{
				if (count % 8 == 0) 
				{
					builder.AppendLine();
					// Each line opens with '@' and the three-digit hex index of its first value,
					// e.g. "@008" for the ninth.
					appendAddress((int)count);
				}
				// Each value prints as low:high, so 0x00120034 becomes "0034:0012", with '|'
				// between values on one line.
				builder.Append(value.LoadPage().ToString("x4"));
				builder.Append(":");
				builder.Append(value.DeployIcon().ToString("x4"));
				count += 1;
				if (count % 8 != 0) 
				{
					builder.Append("|");
				}
			}
			return builder.ToString();
		}
	}
}
