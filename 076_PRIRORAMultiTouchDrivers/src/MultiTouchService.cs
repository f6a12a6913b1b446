/*
 * Defines the named-pipe WCF duplex contract that lets a process receive touch reports from a
 * touch server, and the proxy driver that uses it. ProxyMultiTouchDriver opens a client, registers
 * itself as the callback and calls Connect with its process id. Reports then arrive through
 * Deliver and enter the shared Report path. A channel fault schedules a delayed reconnect that
 * closes and reopens the client under m_Lock unless the driver is disposed.
 */
using System;
using System.Diagnostics;
using System.Threading;

using System.ServiceModel;

using PRIRORA.ScreenConfigurationLib;
using PRIRORA.Severity;

namespace PRIRORA.MultiTouchDrivers
{
	public enum GetValueReturn
	{
		NotSupported = 0,
		NotPresent = 1,
		Success = 2
	}

	[ServiceContract(CallbackContract = typeof(IMultiTouchCallback))]
	public interface IMultiTouchService 
	{
		[OperationContract]
		bool Connect(uint processID);

		[OperationContract]
		bool Disconnect(uint processID);
	}

	public class MultiTouchServiceClient : ClientBase<IMultiTouchService>, IMultiTouchService
	{
		public MultiTouchServiceClient(InstanceContext callbackInstance, string remoteAddress) : 
			base(callbackInstance, new NetNamedPipeBinding(NetNamedPipeSecurityMode.None), new EndpointAddress(remoteAddress)) { }

		public bool Connect(uint processID) { return Channel.Connect(processID); }
		public bool Disconnect(uint processID) { return Channel.Disconnect(processID); }
	}

	public interface IMultiTouchCallback
	{
		[OperationContract(IsOneWay = true)]
		void Deliver(MultiTouchReport report);
	}

	/// <summary>
	/// UseSynchronizationContext=false runs Deliver on WCF threads rather than the UI thread, and
	/// Report then marshals contacts to the dispatcher when one exists. Single concurrency allows
	/// one callback at a time.
	/// </summary>
	[CallbackBehavior(UseSynchronizationContext=false, ConcurrencyMode = ConcurrencyMode.Single)]
	public class ProxyMultiTouchDriver : MultiTouchDriver, IMultiTouchCallback
	{
		#region Class variables

		private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("ProxyMultiTouchDriver", true);
		/// <summary>
		/// Milliseconds that Reconnect sleeps before closing and reopening.
		/// </summary>
		private const int c_ReconnectDelay = 1000;

		#endregion

		#region Instance variables

		private MultiTouchServiceClient m_Client;
		/// <summary>
		/// Volatile because the reconnect thread writes it while Present reads it on other threads.
		/// </summary>
		private volatile bool m_Connected;
		private readonly object m_Lock = new object();
		/// <summary>
		/// Set under m_Lock by OnDispose, so a pending Reconnect returns instead of reopening a
		/// disposed driver.
		/// </summary>
		private bool m_Disposed;
		#endregion

		#region Constructor

		public ProxyMultiTouchDriver(ScreenSettings settings) : base(settings)
		{
			Open();
		}

		#endregion

		#region Private utilities

		/// <summary>
		/// Open the remote connection.
		/// </summary>
		private void Open()
		{
			try
			{
				InstanceContext callbackInstance = new InstanceContext(this);
				// TouchProductId holds the pipe endpoint address here.
				m_Client = new MultiTouchServiceClient(callbackInstance, m_Settings.TouchProductId);
				m_Client.InnerChannel.Closed += new EventHandler(InnerChannel_Closed);
				m_Client.InnerChannel.Faulted += new EventHandler(InnerChannel_Faulted);
				m_Connected = m_Client.Connect(m_CurrentProcessId);

				s_trace.TraceEvent(TraceEventType.Information, 0, "Opened remote touch server {0} {1}.", m_Settings.TouchVendorId, m_Settings.TouchProductId);
			}
			catch (Exception ex)
			{
				// Only logs the error; m_Connected keeps the value it had before this attempt.
				s_trace.TraceEvent(TraceEventType.Error, 0, "Error opening remote touch server {0} {1}: {2}.", m_Settings.TouchVendorId, m_Settings.TouchProductId, ex.Message);
			}
		}

		private void InnerChannel_Faulted(object sender, EventArgs e)
		{
			// Reconnect runs asynchronously so this handler returns at once; it waits
			// c_ReconnectDelay first.
			s_trace.TraceEvent(TraceEventType.Error, 0, "Fault on remote touch service {0} {1}.", m_Settings.TouchVendorId, m_Settings.TouchProductId);
			(new Action(Reconnect)).BeginInvoke(null, null);
		}

		private void InnerChannel_Closed(object sender, EventArgs e)
		{
			s_trace.TraceEvent(TraceEventType.Error, 0, "Connection to remote touch service {0} {1} closed.", m_Settings.TouchVendorId, m_Settings.TouchProductId);
		}

		/// <summary>
		/// Reconnect to remote server.
		/// </summary>
		void Reconnect()
		{
			Thread.Sleep(c_ReconnectDelay);
			lock (m_Lock)
			{
				if (m_Disposed)
					return;
				Close();
				Open();
			}
		}

		/// <summary>
		/// Close the remote connection.
		/// </summary>
		private void Close()
		{
			try
			{
				m_Connected = false;
				if (m_Client != null)
				{
					// The handlers are removed before Close so this deliberate close does not log
					// through InnerChannel_Closed.
					m_Client.InnerChannel.Closed -= new EventHandler(InnerChannel_Closed);
					m_Client.InnerChannel.Faulted -= new EventHandler(InnerChannel_Faulted);
					m_Client.Close();
					m_Client = null;
				}
			}
			catch (Exception ex)
			{
				s_trace.TraceEvent(TraceEventType.Warning, 0, "Error closing remote touch server {0} {1}: {2}.", m_Settings.TouchVendorId, m_Settings.TouchProductId, ex.Message);
				if (m_Client != null)
				{
					// Abort is the fallback when Close throws, as it does on a faulted channel.
					m_Client.Abort();
					m_Client = null;
				}
			}
		}
		#endregion

		protected override bool ParseReport(MultiTouchReport report)
		{
			// Remote reports already hold screen-coordinate contacts built by the server, so there
			// is nothing to parse.
			return true;
		}

		#region Properties

		/// <summary>
		/// Is the remote connection active?
		/// </summary>
		public override bool Present
		{
			get { return m_Connected; }
		}

		#endregion

		#region Methods

		protected override void OnDispose()
		{
			lock (m_Lock)
			{
				m_Disposed = true;
				Close();
			}
			base.OnDispose();
		}

		#region IMultiTouchCallback support

		public void Deliver(MultiTouchReport report)
		{
			this.Report(report);
		}

		#endregion

		#endregion
	}
}
