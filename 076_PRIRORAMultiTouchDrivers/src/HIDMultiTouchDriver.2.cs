using System;
using System.Diagnostics;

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
	/// Base class for HID-based multi-touch drivers.
	/// </summary>
	public abstract class HIDMultiTouchDriver : MultiTouchDriver, IHIDReportCallback
	{
		#region Class variables

		private static SeverityTraceSource s_trace = new SeverityTraceSource("HIDMultiTouchDriver", true);

		#endregion

		#region Instance variables
		/// <summary>
		/// HID device
		/// </summary>
		private IHIDDevice m_hidDevice;
		/// <summary>
		/// Set on the first error and cleared on the next open, so OnTouchChanged is raised only
		/// once per lost/restored transition.
		/// </summary>
		private bool m_bError;

		#endregion

		#region Constructor

		/// <summary>
		/// Instance constructor.
		/// </summary>
		/// <param name="settings">panel settings</param>
		public HIDMultiTouchDriver(ScreenSettings settings) : base(settings)
		{
			// open HID device, if enabled
			if (Enabled)
			{
				try 
				{
					// The as-cast yields null rather than throwing if the COM object does not
					// expose IHIDDevice.
					m_hidDevice = new HIDDevice() as IHIDDevice;
					if (m_hidDevice == null)
						throw new ApplicationException("Cannot create HIDDevice.");

					// The callback is registered before Open, so OnOpen and any early reports
					// already have a receiver.
					if (m_hidDevice.SetReportCallback(this) != 0)
						throw new ApplicationException("Cannot register report callback.");

					if (m_hidDevice.Open(m_Settings.TouchVendorId, m_Settings.TouchProductId, m_Settings.TouchDeviceNo) != 0)
						throw new ApplicationException("Cannot open device.");
				}
				catch (Exception ex)
				{
					s_trace.TraceEvent(TraceEventType.Error, 0, "Error opening touch screen {0} : {1}.", m_Settings.Name, ex.Message);
					// If opening fails the driver is disabled for good: Report ignores every later
					// report, and Present stays false while m_hidDevice is null.
					Enabled = false;
				}
			}
		}

		#endregion

		#region Properties

		/// <summary>
		/// Is the device active?
		/// </summary>
		public override bool Present
		{
			// The COM methods return 0 for success, so 0 here means the device is present.
			get { return m_hidDevice == null ? false : m_hidDevice.IsPresent() == 0; }
		}

		#endregion

		#region Methods

		/// <summary>
		/// Parse a report.
		/// </summary>
		/// <param name="report">report</param>
		protected override bool ParseReport(MultiTouchReport report)
		{
			// If a report of another type is passed here, ParseHIDReport receives null.
			return ParseHIDReport(report as HIDMultiTouchReport);
		}

		/// <summary>
		/// Parse a HID report (to be defined by driver).
		/// </summary>
		/// <param name="rep"></param>
		/// <returns></returns>
		protected abstract bool ParseHIDReport(HIDMultiTouchReport rep);

		protected override void OnDispose()
		{
			base.OnDispose();

			// close the device, free the callback reference
			if (m_hidDevice != null)
			{
				// The device is closed before the callback is cleared, so the OnClose notification
				// can still arrive.
				m_hidDevice.Close();
				m_hidDevice.SetReportCallback(null);
				m_hidDevice = null;
			}
		}
		#endregion

		#region IHIDReportCallback

		/// <summary>
		/// Called by HIDLibrary to signal an eror.
		/// </summary>
		/// <param name="error"></param>
		/// <returns></returns>
		public int OnError(string error)
		{
			s_trace.TraceEvent(TraceEventType.Error, 0, "HIDLibrary: {0}.", error);

			if (!m_bError)
			{
				m_bError = true;
				Singleton<MultiTouchHandler>.Instance.OnTouchChanged(m_Settings,false);
			}
			return 0;
		}

		/// <summary>
		/// Called by HIDLibrary when a report is received.
		/// </summary>
		/// <param name="report"></param>
		/// <returns></returns>
		public int OnReport(IHIDReport report)
		{
			// A report arrives on the HID library's thread. Report then either parses and delivers
			// it on this thread, or queues it to the dispatcher.
			Report(new HIDMultiTouchReport(report));
			return 0;
		}

		/// <summary>
		/// Called by HIDLibrary when the device has been opened.
		/// </summary>
		/// <returns></returns>
		public int OnOpen()
		{
			if (m_bError)
			{
				Singleton<MultiTouchHandler>.Instance.OnTouchChanged(m_Settings, true);
				m_bError = false;
			}

			s_trace.TraceEvent(TraceEventType.Information, 0, "Touch screen {0} opened.", m_Settings.Name);
			return 0;
		}

		/// <summary>
		/// Called by HIDLibrary when the device has been closed.
		/// </summary>
		/// <returns></returns>
		public int OnClose()
		{
			s_trace.TraceEvent(TraceEventType.Information, 0, "Touch screen {0} closed.", m_Settings.Name);
			return 0;
		}
		#endregion
	}
}
