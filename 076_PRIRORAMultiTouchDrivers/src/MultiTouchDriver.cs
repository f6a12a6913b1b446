using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Reflection;

using Microsoft.Win32.SafeHandles;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;

using System.ServiceModel;

using PRIRORA.HIDLibrary;
using PRIRORA.ScreenConfigurationLib;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using System.Runtime.CompilerServices;
using System.Security;

namespace PRIRORA.MultiTouchDrivers
{
	/// <summary>
	/// Abstract base class for drivers.
	/// </summary>
	public abstract class MultiTouchDriver : IDisposable
	{
		#region Class variables

		private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("MultiTouchDriver", true);

		/// <summary>
		/// Touch delivery is queued at Normal priority, so it runs behind input and render work the
		/// dispatcher already holds at higher priority.
		/// </summary>
		private static readonly DispatcherPriority c_TouchPriority = DispatcherPriority.Normal;
		/// <summary>
		/// When true, each touch is also reported to the parent window's source before the window
		/// itself, as long as that parent belongs to this process.
		/// </summary>
		private static bool c_SendToParent = false;
		#endregion

		#region Instance variables

		protected ScreenSettings m_Settings;
		protected Dispatcher m_Dispatcher;
		protected uint m_CurrentProcessId;

		/// <summary>
		/// Keyed by touch ID, so two panels must use different ID ranges (see StartTouchId) or they
		/// will share one device object.
		/// </summary>
		private Dictionary<int,CustomTouchDevice> m_Devices = new Dictionary<int,CustomTouchDevice>();

		#endregion

		#region Constructor

		protected MultiTouchDriver(ScreenSettings settings)
		{
			m_Settings = settings;

			// A server instance has no dispatcher, so its reports are handled on the thread that
			// calls Report.
			if (!Singleton<MultiTouchHandler>.Instance.IsServer && Application.Current != null)
				m_Dispatcher = Application.Current.Dispatcher;

			m_CurrentProcessId = Win32.GetCurrentProcessId();
		}

		#endregion

		#region Properties

		/// <summary>
		/// The screen settings.
		/// </summary>
		internal ScreenSettings Screen 
		{ 
			get { return m_Settings; }
			set { m_Settings = value; }
		}

		/// <summary>
		/// Is the driver enabled?
		/// </summary>
		internal bool Enabled 
		{ 
			get { return m_Settings.TouchEnabled; }
			set { m_Settings.TouchEnabled = value; }
		}

		/// <summary>
		/// Is the device present?
		/// </summary>
		public abstract bool Present { get; }

		#endregion

		#region Methods

		/// <summary>
		/// Create a driver from a ScreenSettings object.
		/// </summary>
		/// <param name="settings">screen settings</param>
		/// <returns>driver</returns>
		internal static MultiTouchDriver Create(ScreenSettings settings) 
		{
			try 
			{
				// Accepts "TypeName" resolved through Type.GetType, or "AssemblyName:TypeName"
				// loaded from the named assembly. A name with more than one colon uses only the
				// first two parts.
				string[] components = settings.TouchDriver.Split(':');
				Type type = null;
				if (components.Length == 1)
					type = Type.GetType(components[0]);
				else
				{
					Assembly asm = Assembly.Load(new AssemblyName(components[0]));
					type = asm.GetType(components[1]);
				}
				if (type == null)
				{
					s_trace.TraceEvent(TraceEventType.Error, 0, "Cannot find class {0}.", settings.TouchDriver);
					return null;
				}

				if (!type.IsSubclassOf(typeof(MultiTouchDriver)))
				{
					s_trace.TraceEvent(TraceEventType.Error, 0, "Driver class {0} must be derived from PRIRORA.MultiTouchDrivers.MultiTouchDriver.", settings.TouchDriver);
					return null;
				}

				// Only a public constructor taking exactly one ScreenSettings is found, because
				// GetConstructor with a type array searches public instance constructors.
				ConstructorInfo constructor = type.GetConstructor(new Type[] {typeof(ScreenSettings)});
				if (constructor == null)
				{
					s_trace.TraceEvent(TraceEventType.Error, 0, "Driver class {0} must have a public constructor taking ScreenSettings parameters.", settings.TouchDriver);
					return null;
				}

				// Any exception raised while loading or constructing is logged, and null is
				// returned, so callers must handle a null driver.
				return constructor.Invoke(new object[] {settings}) as MultiTouchDriver;
			}
			catch (Exception ex)
			{
				s_trace.TraceEvent(TraceEventType.Error, 0, "Cannot create MultiTouchDriver {0}: {1}.", settings.TouchDriver, ex.Message);
			}
			return null;
		}

		/// <summary>
		/// Process a report (to be called by the derived class).
		/// </summary>
		/// <param name="report">report</param>
		protected void Report(MultiTouchReport report)
		{
			// Reports from a disabled driver are dropped silently, without being parsed.
			if (Enabled)
			{
				try 
				{
					// Reports with no contacts are parsed but never dispatched, so nothing is sent
					// for an empty report.
					if (!ParseReport(report))
						s_trace.TraceEvent(TraceEventType.Warning, 0, "ParseReport on {0} returned false.", m_Settings.Name);
					else if (report.Contacts.Count > 0)
						if (m_Dispatcher == null)
							ReportContacts(report);
						else
							m_Dispatcher.BeginInvoke(new Action<MultiTouchReport>(ReportContacts), c_TouchPriority, report);
				}
				catch (Exception ex)
				{
					s_trace.TraceEvent(TraceEventType.Error, 0, "ParseReport on {0} exception: {1}", m_Settings.Name, ex.Message);
				}
			}
		}
		
		
		/// <summary>
		/// Process the current contacts in the report, dispatching or sending as needed.
		/// </summary>
		/// <param name="report">report</param>
		private void ReportContacts(MultiTouchReport report)
		{
			// Created lazily and keyed by process ID, so every touch bound for one foreign process
			// goes out in a single report.
			Dictionary<uint,MultiTouchReport> remote = null;
			foreach (TouchContact touch in report.Contacts)
			{
				// first search if the touch device is already created
				CustomTouchDevice device = null;
				m_Devices.TryGetValue(touch.ID, out device);

				PresentationSource source = null;

				// if the device is already activated, use it
				if (device != null && device.IsActive)
				{
					source = device.ActiveSource;
					// Assumes every active source is an HwndSource. Any other PresentationSource
					// type throws here, which drops the rest of this report.
					IntPtr hwnd = (source as HwndSource).Handle;

					// check if the window is being destroyed
					if (source.IsDisposed || hwnd == IntPtr.Zero || Win32.IsWindowVisible(hwnd) == 0)
						source = null;
				}

				PresentationSource parent = null;

				// if no active source is found and/or no device found
				if (source == null)
				{
					// Touch X and Y are screen coordinates, because they are used here for hit
					// testing the screen.
					IntPtr hwnd = Win32.WindowFromPoint(new tagPOINT(touch.X, touch.Y));
					if (hwnd != IntPtr.Zero)
					{
						uint windowProcessID;
						Win32.GetWindowThreadProcessId(hwnd, out windowProcessID);
						// Only windows owned by this process can be driven directly. Other
						// processes are reached through the service, and only when this instance
						// is the server.
						if (windowProcessID == m_CurrentProcessId)
						{
							// FromHwnd returns null for a window that is not WPF, so touches over
							// such windows in this process are dropped.
							source = HwndSource.FromHwnd(hwnd);

							if (c_SendToParent && source != null)
							{
								IntPtr hwndParent = Win32.GetParent(hwnd);
								if (hwndParent != IntPtr.Zero)
									parent = HwndSource.FromHwnd(hwndParent);
							}
						}
						else if (Singleton<MultiTouchHandler>.Instance.IsServer)
						{
							// remote window, so send to remote touch route
							if (remote == null)
								remote = new Dictionary<uint,MultiTouchReport>();

							MultiTouchReport remoteReport;
							if (!remote.TryGetValue(windowProcessID, out remoteReport))
							{
								remoteReport = new MultiTouchReport();
								remote.Add(windowProcessID, remoteReport);
							}
							remoteReport.Contacts.Add(touch);
						}
					}
				}

				// The parent is reported first, using the same device object as the child.
				if (parent != null)
					ReportContact(parent, touch, device);

				if (source != null)
					ReportContact(source, touch, device);
			}

			if (remote != null)
				foreach (KeyValuePair<uint,MultiTouchReport> entry in remote)
					Singleton<MultiTouchHandler>.Instance.Deliver(entry.Key, entry.Value);
		}

		/// <summary>
		/// Report a contact in an underlying source.
		/// </summary>
		/// <param name="source">source</param>
		/// <param name="contact">contact</param>
		private void ReportContact(PresentationSource source, TouchContact contact, CustomTouchDevice device)
		{
			// Invoke is synchronous, so the driver thread waits until the window's own dispatcher
			// has handled the contact.
			if (!source.Dispatcher.CheckAccess())
				source.Dispatcher.Invoke(new Action<PresentationSource, TouchContact, CustomTouchDevice>(ReportContact), source, contact, device);
			else if (source.RootVisual != null && MultiTouchHandler.GetMultiTouchSupport(source.RootVisual))
			{
				// if the device is not found, create one and store it
				if (device == null)
				{
					// The device is bound to the first source that accepts the touch ID. It is
					// kept in m_Devices for reuse on later reports.
					device = new CustomTouchDevice(contact.ID, source);
					m_Devices.Add(contact.ID, device);
				}

				Point pos = new Point(contact.X, contact.Y);
				Size size = new Size(contact.Width, contact.Height);
				// The screen point is converted into root-visual coordinates, because the device
				// reports positions relative to the window.
				device.ReportContact(source, source.RootVisual.PointFromScreen(pos), size, contact.Down);
			}
		}
		
		protected virtual void OnDispose()
		{
			s_trace.TraceEvent(TraceEventType.Verbose, 0, "Driver for {0} disposed.", m_Settings.Name);
		}
		#endregion

		#region Abstract methods

		/// <summary>
		/// Parse a read report.
		/// </summary>
		/// <param name="report">report</param>
		protected abstract bool ParseReport(MultiTouchReport report);

		#endregion

		#region IDisposable Members

		/// <summary>
		/// Dispose of the driver: close the device and free resources.
		/// </summary>
		public void Dispose()
		{
			// Dispose does not track whether it already ran. Each call runs OnDispose again.
			OnDispose();
		}

		#endregion
	}
}
