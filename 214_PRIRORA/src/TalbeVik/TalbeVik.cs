/*
 * Holds small helpers used by the update and input-mapping code: a typed value box behind a
 * type-erased interface, a name lookup over a linked list, and asynchronous download workers with
 * a watchdog. The workers wrap one WebClient each; a derived constructor starts one download, each
 * start or progress event rearms a one-shot watchdog timer, and completion or timeout turns the
 * outcome into a callback before the worker is handed back to its downloader. A single lock
 * serializes the WebClient events, the timer callback and Dispose, so nothing runs after disposal.
 * A separate accelerator maps an input range onto an output range with a straight middle segment
 * and optional quadratic knees, and can invert that mapping.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Threading;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.TalbeVik
{
	/// <summary>
	/// Stores one value of T behind IValueHolder so values of different types can be kept in one
	/// collection and read back with the exact type.
	/// </summary>
	internal class ValueHolder<T> : IValueHolder
	{
		private readonly T value;
		public ValueHolder(T value)
		{
			this.value = value;
		}
		/// <summary>
		/// Succeeds only when TValue is exactly T, because generic classes are invariant; for
		/// example a holder of string asked for object throws InvalidCastException instead of
		/// converting.
		/// </summary>
		public TValue GetValue<TValue>()
		{
			var holder = this as ValueHolder<TValue>;
			if (holder != null)
			{
				return holder.value;
			}
			throw new InvalidCastException(string.Format(CultureInfo.InvariantCulture, "Cannot cast from type {0} to {1}", typeof(T), typeof(TValue)));
		}
		/// <summary>
		/// Reports the runtime type of the stored value, which for reference types can be a class
		/// derived from T rather than T itself.
		/// </summary>
		public Type GetValueType()
		{
			return value.GetType();
		}
		public string GetValueString()
		{
			return value.ToString();
		}
	}
}
namespace PRIRORA.TalbeVik
{
	/// <summary>
	/// Lookup helpers for the list of initialization steps.
	/// </summary>
	internal static class LinkedListExtensions
	{
		/// <summary>
		/// Scans from the head and returns the first node whose Name equals the given name by
		/// ordinal string comparison, or null when the list is empty or nothing matches.
		/// </summary>
		public static LinkedListNode<PRIRORA.TalbeVik.IPerformsInit> FindByName(this LinkedList<PRIRORA.TalbeVik.IPerformsInit> list, string name)
		{
			for (var node = list.First; node != null; node = node.Next)
			{
				if (node.Value.Name == name)
				{
					return node;
				}
			}
			return null;
		}
	}
}
namespace PRIRORA.TalbeVik
{
	/// <summary>
	/// Base for one-shot downloads: derived classes start a request in their constructor and
	/// override the On hooks to turn results into callbacks, while this class owns the WebClient,
	/// the watchdog timer and the lock that orders them.
	/// </summary>
	internal abstract class SoftwareUpdateWorker : IDisposable
	{
		private readonly PRIRORA.TalbeVik.SoftwareUpdate.SoftwareUpdateDownloader m_Downloader;
		/// <summary>
		/// Created without a due time, so it stays idle until a download start or a progress event
		/// arms it.
		/// </summary>
		private Timer m_WatchdogTimer;
		private WebClient m_WebClient;
		private bool m_Disposed;
		/// <summary>
		/// Guards the WebClient, the timer and m_Disposed against the WebClient event threads, the
		/// timer thread and Dispose running at the same time.
		/// </summary>
		private readonly object m_SyncRoot = new object();

		protected SoftwareUpdateWorker(PRIRORA.TalbeVik.SoftwareUpdate.SoftwareUpdateDownloader downloader)
		{
			m_Downloader = downloader;
			// Every event is wired before any download can start, so a derived constructor that
			// calls DownloadStringAsync or DownloadDataAsync never misses a completion.
			m_WatchdogTimer = new Timer(DownloadDataWatchdogTimerTimedOut);
			m_WebClient = new WebClient();
			m_WebClient.DownloadStringCompleted += WebClientDownloadStringCompleted;
			m_WebClient.DownloadDataCompleted += WebClientDownloadDataCompleted;
			m_WebClient.DownloadProgressChanged += WebClientDownloadProgressChanged;
		}

		private PRIRORA.TalbeVik.SoftwareUpdate.SoftwareUpdateDownloader SoftwareUpdateDownloader
		{
			get { return m_Downloader; }
		}

		#region IDisposable Members

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		#endregion

		#region Dispose pattern

		/// <summary>
		/// Runs at most once because m_Disposed is set under the lock, and a call with disposing
		/// false does nothing; afterwards every handler and download start returns at once.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (!disposing || m_Disposed)
			{
				return;
			}

			lock (m_SyncRoot)
			{
				m_WatchdogTimer.Dispose();
				m_WatchdogTimer = null;
				m_WebClient.Dispose();
				m_WebClient = null;
				m_Disposed = true;
			}
		}

		#endregion

		#region Download

		/// <summary>
		/// Arms the watchdog before starting the request so a server that never answers still ends
		/// in OnWatchdogTimedOut; does nothing once disposed.
		/// </summary>
		protected void DownloadStringAsync(Uri uri)
		{
			lock (m_SyncRoot)
			{
				if (m_Disposed)
				{
					return;
				}
				// One-shot timer: due in WatchdogTimeout milliseconds with no period, so it fires
				// once unless a later call rearms or stops it.
				m_WatchdogTimer.Change(WatchdogTimeout, -1);
				m_WebClient.DownloadStringAsync(uri);
			}
		}

		protected void DownloadDataAsync(Uri uri)
		{
			lock (m_SyncRoot)
			{
				if (m_Disposed)
				{
					return;
				}
				m_WatchdogTimer.Change(WatchdogTimeout, -1);
				m_WebClient.DownloadDataAsync(uri);
			}
		}

		#endregion

		#region Overrides

		protected virtual void OnDownloadStringCompleted(DownloadStringCompletedEventArgs e)
		{
		}

		protected virtual void OnDownloadDataCompleted(DownloadDataCompletedEventArgs e)
		{
		}

		protected virtual void OnDownloadProgressChanged(DownloadProgressChangedEventArgs e)
		{
		}

		protected virtual void OnWatchdogTimedOut()
		{
		}

		#endregion

		#region Event handlers

		/// <summary>
		/// Completion path: stop the watchdog, let the subclass report the result, then return the
		/// worker to the downloader, all under the lock so a timeout cannot interleave.
		/// </summary>
		private void WebClientDownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
		{
			lock (m_SyncRoot)
			{
				if (m_Disposed)
				{
					return;
				}
				m_WatchdogTimer.Change(-1, -1);
				OnDownloadStringCompleted(e);
				// Runs after the subclass hook, so the result callback has already been invoked
				// when the downloader gets the worker back.
				SoftwareUpdateDownloader.BuildAssistant(this);
			}
		}

		private void WebClientDownloadDataCompleted(object sender, DownloadDataCompletedEventArgs e)
		{
			lock (m_SyncRoot)
			{
				if (m_Disposed)
				{
					return;
				}
				m_WatchdogTimer.Change(-1, -1);
				OnDownloadDataCompleted(e);
				SoftwareUpdateDownloader.BuildAssistant(this);
			}
		}

		/// <summary>
		/// Each progress report pushes the deadline out by another full timeout, so a slow but
		/// steady download is not cancelled; only ten seconds without any event trips the watchdog.
		/// </summary>
		private void WebClientDownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
		{
			lock (m_SyncRoot)
			{
				if (m_Disposed)
				{
					return;
				}
				m_WatchdogTimer.Change(WatchdogTimeout, -1);
				OnDownloadProgressChanged(e);
			}
		}

		// If a Web Request is hanging, e.g. expecting a response with no data or something else going wrong we need to ensure that the request is Canceled.
		private void DownloadDataWatchdogTimerTimedOut(object state)
		{
			// Runs on a thread-pool thread, so the debug name is set here and always cleared in
			// finally even when the handler fails.
			try
			{
				PRIRORA.UtilsLib.ThreadManager.AddAndSetDebugName("SoftwareUpdateWorker.DownloadDataWatchdogTimerTimedOut");

				lock (m_SyncRoot)
				{
					if (m_Disposed)
					{
						return;
					}
					m_WebClient.CancelAsync();
					OnWatchdogTimedOut();
					SoftwareUpdateDownloader.BuildAssistant(this);
				}
			}
			catch (Exception exception)
			{
				s_TraceSource.TraceEvent(TraceEventType.Error, 0, String.Format("DownloadDataWatchdogTimerTimedOut failed with {0}", exception));
				// Exceptions are logged and swallowed unless the process is configured to
				// terminate on unhandled exceptions, in which case they are rethrown from the
				// timer thread.
				if (ProcessUtil.UnhandledExceptionsTerminateProcess)
				{
					throw;
				}
			}
			finally
			{
				PRIRORA.UtilsLib.ThreadManager.ClearDebugName();
			}
		}

		#endregion

		#region Constants and Fields

		private static readonly SeverityTraceSource s_TraceSource = new SeverityTraceSource("SoftwareUpdateWorker",
			SourceLevels.Information);

		/// <summary>
		/// Watchdog timeout in milliseconds, used both when a download starts and on every progress
		/// event.
		/// </summary>
		private const int WatchdogTimeout = 10000;

		#endregion
	}
}
namespace PRIRORA.TalbeVik
{
	/// <summary>
	/// Checks for the latest software version by downloading a status document and reducing every
	/// outcome to one UpdateCheckCompletedData callback.
	/// </summary>
	internal sealed class UpdateFileCheckWorker : SoftwareUpdateWorker
	{
		private readonly PRIRORA.TalbeVik.SoftwareUpdate.UpdateCheckCompletedCallback m_UpdateCheckCompleted;

		public UpdateFileCheckWorker(PRIRORA.TalbeVik.SoftwareUpdate.SoftwareUpdateDownloader downloader, PRIRORA.TalbeVik.SoftwareUpdate.SoftwareData softwareData, PRIRORA.TalbeVik.SoftwareUpdate.UpdateCheckCompletedCallback updateCheckCompleted)
			: base(downloader)
		{
			m_UpdateCheckCompleted = updateCheckCompleted;
			// Null OS, product or version fields become empty query values; each is escaped before
			// being put in the query string, and the request starts as soon as the base
			// constructor has finished.
			DownloadStringAsync(new Uri("https://api.updates.example/software/latest?os=" + Uri.EscapeDataString(softwareData.OS ?? string.Empty) + "&product=" + Uri.EscapeDataString(softwareData.Product ?? string.Empty) +
							   "&version=" + Uri.EscapeDataString(softwareData.Version ?? string.Empty) + "&guid=" + softwareData.ProductUserGuid));
		}

		private PRIRORA.TalbeVik.SoftwareUpdate.UpdateCheckCompletedCallback UpdateCheckCompleted
		{
			get { return m_UpdateCheckCompleted; }
		}

		/// <summary>
		/// Maps outcomes: cancellation, transport errors, an unparsable response, a missing status
		/// or body, and an unknown status text all report BadRequest with a message; OK reports the
		/// body as data; any other status passes the body as the error message with an empty body.
		/// </summary>
		protected override void OnDownloadStringCompleted(DownloadStringCompletedEventArgs e)
		{
			if (e.Cancelled)
			{
				InvokeUpdateCheckCompleted(HttpStatusCode.BadRequest, "Request was cancelled.", String.Empty);
				return;
			}

			if (e.Error != null)
			{
				InvokeUpdateCheckCompleted(HttpStatusCode.BadRequest, e.Error.Message, String.Empty);
				return;
			}

			string statusCodeText;
			string body;
			if (!TryParseJson(e.Result, out statusCodeText, out body))
			{
				InvokeUpdateCheckCompleted(HttpStatusCode.BadRequest, "Failed to parse response.", String.Empty);
				return;
			}

			if (String.IsNullOrEmpty(statusCodeText))
			{
				InvokeUpdateCheckCompleted(HttpStatusCode.BadRequest, "No response status code found.", String.Empty);
				return;
			}

			if (String.IsNullOrEmpty(body))
			{
				InvokeUpdateCheckCompleted(HttpStatusCode.BadRequest, "No response body found.", String.Empty);
				return;
			}

			HttpStatusCode statusCode;
			// Accepts either a member name such as NotFound or numeric text such as 404; numeric
			// text parses even when no named member has that value, for example 299.
			if (!Enum.TryParse(statusCodeText, out statusCode))
			{
				InvokeUpdateCheckCompleted(HttpStatusCode.BadRequest, "Failed to parse HTTP status code.", String.Empty);
				return;
			}

			if (statusCode == HttpStatusCode.OK)
			{
				InvokeUpdateCheckCompleted(HttpStatusCode.OK, String.Empty, body);
				return;
			}

			InvokeUpdateCheckCompleted(statusCode, body, String.Empty);
		}

		/// <summary>
		/// Extracts two fields by text search rather than full JSON parsing; for
		/// {"statusCode":200,"body":"abc"} it yields statusCode 200 and body abc. Both outputs are
		/// empty whenever it returns false.
		/// </summary>
		private static bool TryParseJson(string json, out string statusCode, out string body)
		{
			statusCode = String.Empty;
			body = String.Empty;
			try
			{
				// The key match ignores case and takes the first occurrence anywhere in the text.
				int statusStart = json.IndexOf("\"statusCode\":", StringComparison.OrdinalIgnoreCase);
				if (statusStart < 0)
				{
					return false;
				}
				statusStart += "\"statusCode\":".Length;
				// The status value ends at the next comma, so statusCode must be followed by
				// another member to be found.
				int statusEnd = json.IndexOf(',', statusStart);
				if (statusEnd < 0)
				{
					return false;
				}
				if (statusStart >= statusEnd)
				{
					return false;
				}
				statusCode = json.Substring(statusStart, statusEnd - statusStart).Trim();

				// The body key is searched only after the status value, so a body that appears
				// before statusCode is not found.
				int bodyStart = json.IndexOf("\"body\":", statusEnd, StringComparison.OrdinalIgnoreCase);
				if (bodyStart < 0)
				{
					return false;
				}
				bodyStart += "\"body\":".Length;
				// The body runs to the last closing brace of the whole text, so an object body
				// keeps its own braces while the outer brace is dropped.
				int bodyEnd = json.LastIndexOf('}');
				if (bodyEnd < 0)
				{
					return false;
				}
				if (bodyStart >= bodyEnd)
				{
					return false;
				}

				// Removes surrounding whitespace and then every leading and trailing quote
				// character; escape sequences inside the string are left as they are.
				body = json.Substring(bodyStart, bodyEnd - bodyStart).Trim().Trim(new char[] { '"' });

				return true;
			}
			catch (Exception exception)
			{
				s_TraceSource.TraceEvent(TraceEventType.Error, "TryParseJson failed with {0}", exception);
				return false;
			}
		}

		/// <summary>
		/// Swallows and logs callback exceptions so the base completion handler always goes on to
		/// hand the worker back to the downloader.
		/// </summary>
		private void InvokeUpdateCheckCompleted(HttpStatusCode statusCode, string errorMessage, string body)
		{
			try
			{
				UpdateCheckCompleted(new PRIRORA.TalbeVik.SoftwareUpdate.UpdateCheckCompletedData(statusCode, errorMessage, body));
			}
			catch (Exception exception)
			{
				s_TraceSource.TraceEvent(TraceEventType.Error, "UpdateCheckCompleted invocation failed with {0}", exception);
			}
		}

		/// <summary>
		/// A timeout reports RequestTimeout, unlike the other failure paths, which report
		/// BadRequest.
		/// </summary>
		protected override void OnWatchdogTimedOut()
		{
			try
			{
				UpdateCheckCompleted(new PRIRORA.TalbeVik.SoftwareUpdate.UpdateCheckCompletedData(HttpStatusCode.RequestTimeout, "Timed out waiting for data.", string.Empty));
			}
			catch (Exception exception)
			{
				s_TraceSource.TraceEvent(TraceEventType.Error, "UpdateCheckCompleted invocation failed with {0}", exception);
			}
		}
		#region Constants and Fields

		private static readonly SeverityTraceSource s_TraceSource = new SeverityTraceSource("UpdateFileCheckWorker",
			SourceLevels.Information);

		#endregion
	}
}
namespace PRIRORA.TalbeVik
{
	/// <summary>
	/// Downloads one update file as bytes, forwarding progress percentages and reducing the outcome
	/// to a single DownloadDataCompletedData callback.
	/// </summary>
	internal sealed class UpdateFileDownloadWorker : SoftwareUpdateWorker
	{
		/// <summary>
		/// Highest percentage reported so far; progress passed to the callback never goes down even
		/// if the WebClient reports a lower value later.
		/// </summary>
		private int m_Progress;
		private readonly PRIRORA.TalbeVik.SoftwareUpdate.DownloadProgressChangedCallback m_DownloadProgressChanged;
		private readonly PRIRORA.TalbeVik.SoftwareUpdate.DownloadDataCompletedCallback m_DownloadDataCompleted;

		public UpdateFileDownloadWorker(PRIRORA.TalbeVik.SoftwareUpdate.SoftwareUpdateDownloader downloader, string fileName, PRIRORA.TalbeVik.SoftwareUpdate.DownloadProgressChangedCallback downloadProgressChanged, PRIRORA.TalbeVik.SoftwareUpdate.DownloadDataCompletedCallback downloadDataCompleted)
			: base(downloader)
		{
			m_Progress = 0;
			m_DownloadProgressChanged = downloadProgressChanged;
			m_DownloadDataCompleted = downloadDataCompleted;

			DownloadDataAsync(new Uri("https://softwareupdate.updates.example/" + fileName));
		}

		private PRIRORA.TalbeVik.SoftwareUpdate.DownloadProgressChangedCallback DownloadProgressChanged
		{
			get { return m_DownloadProgressChanged; }
		}

		private PRIRORA.TalbeVik.SoftwareUpdate.DownloadDataCompletedCallback DownloadDataCompleted
		{
			get { return m_DownloadDataCompleted; }
		}

		/// <summary>
		/// A cancelled or failed download reports false with an empty array and a message; only a
		/// clean completion passes e.Result on with success true.
		/// </summary>
		protected override void OnDownloadDataCompleted(DownloadDataCompletedEventArgs e)
		{
			if (e.Cancelled)
			{
				InvokeDownloadDataCompleted(false, "Cancelled", Array.Empty<byte>());
				return;
			}

			if (e.Error != null)
			{
				InvokeDownloadDataCompleted(false, e.Error.Message, Array.Empty<byte>());
				return;
			}

			InvokeDownloadDataCompleted(true, String.Empty, e.Result);
		}

		private void InvokeDownloadDataCompleted(bool success, string errorMessage, byte[] data)
		{
			try
			{
				DownloadDataCompleted(new PRIRORA.TalbeVik.SoftwareUpdate.DownloadDataCompletedData(success, errorMessage, data));
			}
			catch (Exception exception)
			{
				s_TraceSource.TraceEvent(TraceEventType.Error, "DownloadDataCompleted invocation failed with {0}", exception);
			}
		}

		protected override void OnDownloadProgressChanged(DownloadProgressChangedEventArgs e)
		{
			try
			{
				// For example, reports of 40 then 35 are both passed on as 40.
				m_Progress = Math.Max(m_Progress, e.ProgressPercentage);
				DownloadProgressChanged(new PRIRORA.TalbeVik.SoftwareUpdate.DownloadProgressChangedData(m_Progress));
			}
			catch (Exception exception)
			{
				s_TraceSource.TraceEvent(TraceEventType.Error, "DownloadProgressChanged invocation failed with {0}", exception);
			}
		}

		/// <summary>
		/// Reports a failed download with an empty payload and the same message wording as the
		/// update check timeout.
		/// </summary>
		protected override void OnWatchdogTimedOut()
		{
			try
			{
				DownloadDataCompleted(new PRIRORA.TalbeVik.SoftwareUpdate.DownloadDataCompletedData(false, "Timed out waiting for data.", Array.Empty<byte>()));
			}
			catch (Exception exception)
			{
				s_TraceSource.TraceEvent(TraceEventType.Error, "DownloadDataCompleted invocation failed with {0}", exception);
			}
		}
		#region Constants and Fields

		private static readonly SeverityTraceSource s_TraceSource = new SeverityTraceSource("UpdateFileDownloadWorker",
			SourceLevels.Information);

		#endregion
	}
}
namespace PRIRORA.TalbeVik
{
	/// <summary>
	/// Maps a value from an input range to an output range using up to three pieces: an optional
	/// quadratic lower knee over the first quarter of the input range, a straight middle segment,
	/// and an optional quadratic upper knee over the last quarter, with matching slopes where
	/// pieces meet.
	/// </summary>
	internal class LinearAccelerator
	{
		/// <summary>
		/// A knee exists only when its output value is not NaN. Example: input 0 to 100, output 0
		/// to 1000 and kneeInOutput 175 give a linear part from (25, 175) to (100, 1000) with slope
		/// 11, and a lower knee 0.16x² + 3x over 0 to 25.
		/// </summary>
		public LinearAccelerator(double minInput, double maxInput, double minOutput, double maxOutput, double kneeInOutput = double.NaN, double kneeOutOutput = double.NaN)
		{
			MinInput = minInput;
			MaxInput = maxInput;
			MinOutput = minOutput;
			MaxOutput = maxOutput;

			var rangeIn = MaxInput - MinInput;
			var haveKneeIn = !double.IsNaN(kneeInOutput);
			var haveKneeOut = !double.IsNaN(kneeOutOutput);

			double minInLinear, minOutLinear;
			if (haveKneeIn)
			{
				// The linear piece starts where the lower knee ends, at 25 percent of the input
				// range, and at the output value given for that knee.
				minInLinear = MinInput + rangeIn*KneeThresholdPercentage;
				minOutLinear = kneeInOutput;
			}
			else
			{
				minInLinear = MinInput;
				minOutLinear = MinOutput;
			}

			double maxInLinear, maxOutLinear;
			if (haveKneeOut)
			{
				maxInLinear = MaxInput - rangeIn*KneeThresholdPercentage;
				maxOutLinear = kneeOutOutput;
			}
			else
			{
				maxInLinear = MaxInput;
				maxOutLinear = MaxOutput;
			}
			// One slope shared by the middle segment and both knees, so the joins have no kink.
			var slope = (maxOutLinear - minOutLinear)/(maxInLinear - minInLinear);

			m_Functions = new List<MappingFunction>();

			if (haveKneeIn)
			{
				m_Functions.Add(CreateLowerKnee(MinInput, MinInput + rangeIn*KneeThresholdPercentage, MinOutput, kneeInOutput,
					slope));
			}

			m_Functions.Add(
				new MappingFunction
				{
					MinInput = minInLinear,
					MaxInput = maxInLinear,
					MinOutput = minOutLinear,
					MaxOutput = maxOutLinear,
					A0 = minOutLinear - slope*minInLinear,
					A1 = slope,
					A2 = 0,
				});

			if (haveKneeOut)
			{
				m_Functions.Add(CreateUpperKnee(MaxInput - rangeIn*KneeThresholdPercentage, MaxInput, kneeOutOutput, MaxOutput,
					slope));
			}
		}

		public double MinInput
		{
			get { return m_MinInput; }
			private set { m_MinInput = value; }
		}

		public double MaxInput
		{
			get { return m_MaxInput; }
			private set { m_MaxInput = value; }
		}

		public double MinOutput
		{
			get { return m_MinOutput; }
			private set { m_MinOutput = value; }
		}

		public double MaxOutput
		{
			get { return m_MaxOutput; }
			private set { m_MaxOutput = value; }
		}

		/// <summary>
		/// Fits y0 + slope·u + c·u² with u = x − x0, so the upper knee starts with the linear slope
		/// at x0 and reaches y1 at x1, then expands it into coefficients of x.
		/// </summary>
		private static MappingFunction CreateUpperKnee(double x0, double x1, double y0, double y1, double slope)
		{
			var m = (x1 - x0);
			var y = (y1 - y0);
			// From the value at x1: c = (y/m − slope)/m, which is zero when the knee's average
			// slope already equals the linear slope.
			var a2 = (y/m - slope)/m;
			var a1 = slope - 2*x0*a2;
			var a0 = y0 - x0*(a1 + x0*a2);

			return new MappingFunction
			{
				MinInput = x0,
				MaxInput = x1,
				MinOutput = y0,
				MaxOutput = y1,
				A0 = a0,
				A1 = a1,
				A2 = a2,
			};
		}

		/// <summary>
		/// Fits y0 + b·u + c·u² with u = x − x0 so the curve ends at y1 with the linear slope at
		/// x1; in the example b = 2·175/25 − 11 = 3 and c = (11 − 7)/25 = 0.16.
		/// </summary>
		private static MappingFunction CreateLowerKnee(double x0, double x1, double y0, double y1, double slope)
		{
			var m = (x1 - x0);
			var y = (y1 - y0);
			// Here a1 holds the coefficient of u, and a0 below holds the coefficient of x after
			// expansion, which is why they are stored as A1 and A0 out of name order.
			var a1 = 2*y/m - slope;
			var a2 = (slope - y/m)/m;
			var a0 = a1 - 2*x0*a2;
			var b0 = y0 - x0*(a1 - x0*a2);

			return new MappingFunction
			{
				MinInput = x0,
				MaxInput = x1,
				MinOutput = y0,
				MaxOutput = y1,
				A0 = b0,
				A1 = a0,
				A2 = a2,
			};
		}

		/// <summary>
		/// Evaluates the first piece whose input range contains the value; shared boundary points
		/// belong to the earlier piece, and both pieces give the same value there. In the example,
		/// input 10 gives 0.16·100 + 3·10 = 46.
		/// </summary>
		public double GetOutputValue(double input)
		{
			PriroraAssert.Assert(MinInput <= input);
			PriroraAssert.Assert(input <= MaxInput);

			// No piece matches only for values outside all ranges, such as NaN; that case asserts
			// and falls back to MinOutput.
			var f = m_Functions.FirstOrDefault(function => function.MinInput <= input && function.MaxInput >= input);
			double result;
			if (f == null)
			{
				PriroraAssert.Assert(false, "LinearAccelerator.GetOutputValue: Error setting up mapping regions");

				result = MinOutput;
			}
			else
			{
				result = f.A2*input*input + f.A1*input + f.A0;
			}

			// Rounding overshoot of less than 0.0001 is clamped to the bound; larger deviations
			// are returned unchanged.
			if ((result > MaxOutput) && ((result - MaxOutput) < 0.0001))
			{
				result = MaxOutput;
			}

			if ((result < MinOutput) && ((MinOutput - result) < 0.0001))
			{
				result = MinOutput;
			}

			return result;
		}

		/// <summary>
		/// Inverts GetOutputValue by choosing the piece by output range and solving it for the
		/// input, with the same 0.0001 clamping at both ends.
		/// </summary>
		public double GetInputValue(double output)
		{
			PriroraAssert.Assert(MinOutput <= output);
			PriroraAssert.Assert(output <= MaxOutput);

			var f = m_Functions.FirstOrDefault(function => function.MinOutput <= output && function.MaxOutput >= output);
			double result;
			if (f == null)
			{
				PriroraAssert.Assert(false, "LinearAccelerator.GetInputValue: Error setting up mapping regions");

				result = MinInput;
			}
			else
			{
				// Linear pieces divide directly; quadratic pieces take the + root of the quadratic
				// formula, for example output 46 gives (−3 + √38.44)/0.32 = 10 in the lower knee.
				result = f.A2.Equals(0)
					? (output - f.A0)/f.A1
					: (-f.A1 + Math.Sqrt(f.A1*f.A1 - 4*f.A2*(f.A0 - output)))/(2*f.A2);
			}

			if ((result > MaxInput) && ((result - MaxInput) < 0.0001))
			{
				result = MaxInput;
			}

			if ((result < MinInput) && ((MinInput - result) < 0.0001))
			{
				result = MinInput;
			}

			return result;
		}

		/// <summary>
		/// One piece: A2·x² + A1·x + A0, valid from MinInput to MaxInput, with the output endpoints
		/// stored for the reverse lookup.
		/// </summary>
		private class MappingFunction
		{
			public double MinOutput { get; set; }
			public double MaxOutput { get; set; }
			public double MinInput { get; set; }
			public double MaxInput { get; set; }
			public double A0 { get; set; }
			public double A1 { get; set; }
			public double A2 { get; set; }
		}

		#region Constants and Fields

		/// <summary>
		/// Share of the input range taken by each knee that is present.
		/// </summary>
		private const double KneeThresholdPercentage = 0.25;
		private double m_MinInput;
		private double m_MaxInput;
		private double m_MinOutput;
		private double m_MaxOutput;
		private readonly List<MappingFunction> m_Functions;

		#endregion
	}
}
namespace PRIRORA.TalbeVik
{
	/// <summary>
	/// Type-erased access to a stored value; GetValue requires the exact stored type, while the
	/// other members allow inspection without knowing it.
	/// </summary>
	internal interface IValueHolder
	{
		TValue GetValue<TValue>();
		Type GetValueType();
		string GetValueString();
	}
}
