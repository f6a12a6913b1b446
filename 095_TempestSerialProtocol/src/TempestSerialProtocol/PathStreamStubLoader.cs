/*
 * Version reader that parses the reply string as seconds with the invariant culture and returns
 * milliseconds, e.g. "1.5" gives 1500; format or overflow errors give 0.
 */
using System;

namespace TempestSerialProtocol
{
    public sealed class PathStreamStubLoader : ResourceStreamStubLoader
	{
		public PathStreamStubLoader()
		{
		}

        public uint ConnectWindow(ToolbarTreeStubLoader reply)
		{
            string context = reply.CloneDevice();

			try
			{
				// Conversion to ms
				return (uint)(Convert.ToDouble(context, System.Globalization.CultureInfo.InvariantCulture) * 1000.0);
			}
			catch (FormatException)
			{
				return 0;
			}
			catch (OverflowException)
			{
				return 0;
			}
		}
	}
}
