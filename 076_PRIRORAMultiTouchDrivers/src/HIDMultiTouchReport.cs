/*
 * Holds the touch contacts taken from one touch-screen report, and adapts a raw HID report so
 * drivers can query it. MultiTouchReport is the serializable container that drivers fill through
 * AddContact. HIDMultiTouchReport adds thin wrappers around the IHIDReport calls that turn their
 * integer status codes into bool or GetValueReturn results.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

using Microsoft.Win32.SafeHandles;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;

using PRIRORA.HIDLibrary;
using PRIRORA.ScreenConfigurationLib;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.MultiTouchDrivers
{
	/// <summary>
	/// Report received from touch screen.
	/// </summary>
	[DataContract]
	public class MultiTouchReport
	{
		#region Instance variables

		/// <summary>
		/// Filled by AddContact and exposed as the serialized Contacts member; the setter lets
		/// deserialization replace the whole list.
		/// </summary>
		protected List<TouchContact> m_Contacts = new List<TouchContact>();

		#endregion

		#region Constructors

		/// <summary>
		/// Instance constructor.
		/// </summary>
		public MultiTouchReport()
		{ }

		#endregion

		#region Properties

		/// <summary>
		/// Serializable copy of current active contacts.
		/// </summary>
		[DataMember]
		public List<TouchContact> Contacts { get { return m_Contacts; } set { m_Contacts = value; } }

		#endregion

		#region Methods

		public void AddContact(int touchId, int x, int y, int width, int height, bool down)
		{
			m_Contacts.Add(new TouchContact(touchId, x, y, width, height, down));
		}

		public void AddContact(int touchId, int x, int y, bool down)
		{
			m_Contacts.Add(new TouchContact(touchId, x, y, down));
		}

		#endregion
	}

	public class HIDMultiTouchReport : MultiTouchReport
	{
		#region Instance variables

		private IHIDReport m_HID;

		#endregion

		#region Constructors

		/// <summary>
		/// Instance constructor.
		/// </summary>
		/// <param name="hid">HID report</param>
		public HIDMultiTouchReport(IHIDReport hid)
		{ m_HID = hid; }

		#endregion

		#region Properties

		/// <summary>
		/// The status code from GetNodeCount is discarded; only the count is passed on.
		/// </summary>
		public ushort NodeCount { get { ushort count = 0; m_HID.GetNodeCount(out count); return count; } }

		#endregion

		#region Methods

		public GetValueReturn GetValue(ushort node, ushort page, ushort usage, out uint value)
		{
			int result = m_HID.GetValue(node, page, usage, out value);
			// Status 0 maps to Success, 1 to NotPresent and any other code to NotSupported. The
			// enum's own numbers differ (Success is 2), so the status cannot simply be cast.
			if (result == 0)
				return GetValueReturn.Success;
			else if (result == 1)
				return GetValueReturn.NotPresent;
			else
				return GetValueReturn.NotSupported;
		}

		/// <summary>
		/// Each bool wrapper here is true only when the HID call returns status 0.
		/// </summary>
		public bool HasUsage(ushort node, ushort page, ushort usage)
		{ return m_HID.HasUsage(node, page, usage) == 0; }

		public bool GetRange(ushort node, ushort page, ushort usage, out int min, out int max)
		{ return m_HID.GetRange(node, page, usage, out min, out max) == 0; }

		public bool Supports(ushort node, ushort page, ushort usage)
		{ return m_HID.Supports(node, page, usage) == 0; }
		#endregion
	}
}
