using System.Diagnostics;

using Microsoft.Win32.SafeHandles;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;

using PRIRORA.ScreenConfigurationLib;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.MultiTouchDrivers
{
	#region HIDGenericDivers
	/// <summary>
	/// Generic driver for HID devices with contact tracking. Works with 3M, eGalax, and other devices.
	/// </summary>
	public class HIDGenericDriver : HIDMultiTouchDriver
	{
		private static SeverityTraceSource s_trace = new SeverityTraceSource("HIDGenericDriver", true);

		/// <summary>
		/// Instance constructor.
		/// </summary>
		/// <param name="settings">driver settings</param>
		public HIDGenericDriver(ScreenSettings settings) : base(settings) { }

		/// <summary>
		/// Parse Driver for 3M UnMT 2002, SCT3300, and SCT800.
		/// </summary>
		/// <param name="rep">HID report</param>
		/// <returns>false in case of error</returns>
		protected override bool ParseHIDReport(HIDMultiTouchReport rep)
		{
			// find number of contacts
			uint count = 0;
			// The reported contact count is kept only to cross-check the number of contacts
			// actually found.
			GetValueReturn result = rep.GetValue(0, 0xD, 0x54, out count);
			int effectiveCount = 0;

			// Node 0 is skipped, because contacts are read from nodes 1 and above.
			for (ushort i = 1; i < rep.NodeCount; i++)
			{
				// get contact id
				uint id;
				rep.GetValue(i, 0xD, 0x51, out id);

				bool valid = false;

				// ID node is called "Device Identifier"
				if (rep.Supports(i, 0xD, 0x47))
				{
					if (rep.HasUsage(i, 0xD, 0x47))
						valid = true;
				}
				else
					valid = id != 0;

				// if has contact id, add it to the list of contacts
				if (valid)
				{
					bool down = rep.HasUsage(i, 0xD, 0x42);

					uint x;
					rep.GetValue(i, 0x1, 0x30, out x);
					int minX, maxX;
					rep.GetRange(i, 0x1, 0x30, out minX, out maxX);
					// The device value is scaled into the screen rectangle. For example, a value
					// of 2048 with range 0..4096 on a bounds width of 1920 at X=0 gives 960. If
					// the range is empty, the division by zero throws, and Report logs and drops
					// the report.
					int realX = (int)((x - minX) * m_Settings.Bounds.Width / (maxX - minX)) + m_Settings.Bounds.X;

					uint y;
					rep.GetValue(i, 0x1, 0x31, out y);
					int minY, maxY;
					rep.GetRange(i, 0x1, 0x31, out minY, out maxY);
					int realY = (int)((y - minY) * m_Settings.Bounds.Height / (maxY - minY)) + m_Settings.Bounds.Y;

					// StartTouchId offsets the IDs so that contacts from separate panels don't
					// collide in the shared device map.
					rep.AddContact((int)id + m_Settings.StartTouchId, realX, realY, down);

					// keep track of actual number of contacts
					effectiveCount++;
				}
			}

			// debug
			if (result == GetValueReturn.Success && effectiveCount != count)
				s_trace.TraceEvent(TraceEventType.Error, 0, "Inconsistent contact count: reported = {0}, found = {1}.", count, effectiveCount);

			// Always returns true. A count mismatch is only logged.
			return true;
		}
	}
	#endregion
}
