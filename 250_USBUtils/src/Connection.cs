/*
 * Talks to one FTDI USB device picked by serial number: Open configures it, Send and Flush write
 * bytes, and SaveContext waits for and then reads a given number of bytes for subclasses. A single
 * lock object guards the device handle, which is null whenever the device is not open. Writes and
 * reads retry partial transfers, at most eleven times. The driver signals an auto-reset event when
 * notified, and the receive wait blocks on it between polls of the available byte count.
 */
using System;
using System.Diagnostics;
using System.Threading;
using FTD2XX_NET;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using USBUtils;

namespace USBUtils {
	public class Connection {
		private static readonly SeverityTraceSource sessionCache = new("USBUtils.Connection", SourceLevels.Information, true, false);

		private readonly string syncObjectDisposed;

		/// <summary>
		/// Device handle, set only by Open and cleared on any failed Open step or on Close.
		/// </summary>
		protected FTDI queryLength;

		/// <summary>
		/// Registered with the driver in Open; CloneMenu waits on it for incoming data.
		/// </summary>
		protected readonly AutoResetEvent cancelCount;

		protected readonly object reasonEnabled;

		public string SerialNumber => syncObjectDisposed;

		protected Connection(string queryID) {
			syncObjectDisposed = queryID;
			queryLength = null;
			cancelCount = new AutoResetEvent(false);
			reasonEnabled = new object();
		}

		/// <summary>
		/// True only when a handle exists and the driver reports it open.
		/// </summary>
		protected bool ListPane() {
			lock (reasonEnabled) return queryLength is not null && queryLength.IsOpen;
		}

		/// <summary>
		/// Each configuration step must succeed in order. On the first failure the handle is closed
		/// where it was opened and set to null, so a later call starts again from scratch. Returns
		/// true only when all steps pass.
		/// </summary>
		public virtual bool Open() {
			lock (reasonEnabled) {
				try {
					queryLength = new FTDI();
					var fT_STATUS = queryLength.OpenBySerialNumber(SerialNumber);
					if (fT_STATUS != 0) {
						sessionCache.TraceEvent(TraceEventType.Error, 0, "Open: Failed to open device: " + fT_STATUS);
						queryLength = null;
						return false;
					}

					if (!queryLength.IsOpen) {
						sessionCache.TraceEvent(TraceEventType.Error, 0, "Open: Failed to verify device as open: " + fT_STATUS);
						queryLength = null;
						return false;
					}

					// Read and write timeouts are 5000 ms each.
					fT_STATUS = queryLength.SetTimeouts(5000u, 5000u);
					if (fT_STATUS != 0) {
						sessionCache.TraceEvent(TraceEventType.Error, 0, "Open: Failed to set SetTimeouts: " + fT_STATUS);
						queryLength.Close();
						queryLength = null;
						return false;
					}

					fT_STATUS = queryLength.SetLatency(2);
					if (fT_STATUS != 0) {
						sessionCache.TraceEvent(TraceEventType.Error, 0, "Open: Failed to set latency: " + fT_STATUS);
						queryLength.Close();
						queryLength = null;
						return false;
					}

					fT_STATUS = queryLength.SetEventNotification(1u, cancelCount);
					if (fT_STATUS != 0) {
						sessionCache.TraceEvent(TraceEventType.Error, 0, "Open: Failed to set notify: " + fT_STATUS);
						queryLength.Close();
						queryLength = null;
						return false;
					}

					fT_STATUS = queryLength.Purge(3u);
					if (fT_STATUS != 0) {
						sessionCache.TraceEvent(TraceEventType.Error, 0, "Open: Failed to purge buffers: " + fT_STATUS);
						queryLength.Close();
						queryLength = null;
						return false;
					}
				} catch (Exception ex) {
					sessionCache.TraceEvent(TraceEventType.Error, 0, "Open: Exception: " + ex.Message);
					try {
						if (queryLength is not null) queryLength.Close();
					} catch (Exception) {
						sessionCache.TraceEvent(TraceEventType.Error, 0, "Open: Failed to call close when open failed with exception: " + ex.Message);
					}

					// When the process is set to die on unhandled exceptions the error is
					// rethrown; otherwise the handle is cleared and false returned.
					if (ProcessUtil.UnhandledExceptionsTerminateProcess) throw;
					queryLength = null;
					return false;
				}
			}

			return true;
		}

		public virtual void Close() {
			sessionCache.TraceEvent(TraceEventType.Information, 8, "Close() called for device serial '{0}'", SerialNumber);
			lock (reasonEnabled) {
				try {
					if (queryLength is not null && queryLength.IsOpen) {
						try {
							queryLength.Close();
						} catch (Exception ex) {
							sessionCache.TraceEvent(TraceEventType.Error, 0, "Close: Exception: " + ex.Message);
							if (ProcessUtil.UnhandledExceptionsTerminateProcess) throw;
						}

						queryLength = null;
						sessionCache.TraceEvent(TraceEventType.Information, 8, "FTDI Close() for device serial '{0}'", SerialNumber);
					}
				} catch (Exception ex2) {
					sessionCache.TraceEvent(TraceEventType.Error, 0, "Close: Exception: " + ex2.Message);
				}
			}
		}

		/// <summary>
		/// Writes the message bytes from index 0 up to its current write position. Each pass copies
		/// the unsent tail to the start of a scratch buffer and writes it, and the count the driver
		/// reports moves the offset on. Example: a 10-byte message written as 6 then 4 bytes ends
		/// after two passes at offset 10. If eleven passes still leave bytes unsent, false is
		/// returned.
		/// </summary>
		public bool Send(SelectionSetAspectToken queryID) {
			lock (reasonEnabled) {
				try {
					uint num = 0u;
					var num2 = 0;
					var num3 = 0;
					if (queryLength is not null) {
						sessionCache.TraceEvent(TraceEventType.Verbose, 0, "Send: Send message {0}", queryID);

						var array = new byte[queryID.SaveContext];
						do {
							Array.Copy(queryID.PrintWindow, num2, array, 0, queryID.SaveContext - num2);
							var fT_STATUS = queryLength.Write(array, queryID.SaveContext - num2, ref num);
							if (fT_STATUS != 0) {
								sessionCache.TraceEvent(TraceEventType.Error, 0, "Send: FTDI.Write returned error status {0}", fT_STATUS.ToString());
								return false;
							}

							num2 += (int)num;
							num3++;
						} while (num2 < queryID.SaveContext && num3 <= 10);

						if (num2 != queryID.SaveContext) return false;
					} else {
						sessionCache.TraceEvent(TraceEventType.Warning, 0, "Send: Device is NULL.");
						return false;
					}
				} catch (Exception ex) {
					sessionCache.TraceEvent(TraceEventType.Error, 0, "Send: Exception: " + ex.Message);
					if (ProcessUtil.UnhandledExceptionsTerminateProcess) throw;
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Writes 256 zero bytes using the same retry scheme as Send. When there is no device it
		/// returns true without writing anything.
		/// </summary>
		public bool Flush() {
			lock (reasonEnabled) {
				try {
					byte[] array = new byte[256];
					uint num = 0u;
					var num2 = 0;
					var num3 = 0;

					for (var i = 0; i < array.Length; i++) {
						array[i] = 0;
					}

					if (queryLength is not null) {
						do {
							// Every pass writes from index 0 of the all-zero buffer, so only the
							// remaining count matters.
							var fT_STATUS = queryLength.Write(array, array.Length - num2, ref num);
							if (fT_STATUS != 0) {
								sessionCache.TraceEvent(TraceEventType.Error, 0, "Flush: FTDI.Write returned error status {0}", fT_STATUS.ToString());
								return false;
							}

							num2 += (int)num;
							num3++;
						} while (num2 < array.Length && num3 <= 10);

						if (num2 != array.Length) return false;
					}
				} catch (Exception ex) {
					sessionCache.TraceEvent(TraceEventType.Error, 0, "Flush: Exception: " + ex.Message);
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Polls the receive queue until at least queryID bytes are waiting, waiting up to 1000 ms
		/// on the data event between polls. With activeFont above zero it gives up after activeFont
		/// + 1 unsignalled waits, e.g. 3 waits for activeFont 2. Zero or less keeps waiting until
		/// data arrives or the handle is cleared. A poll error, including no handle, returns false.
		/// </summary>
		private bool CloneMenu(uint queryID, int activeFont) {
			try {
				int num = 0;
				FTD2XX_NET.FTDI.FT_STATUS fT_STATUS;
				uint num2;
				do {
					fT_STATUS = FTDI.FT_STATUS.FT_OTHER_ERROR;
					num2 = 0u;
					lock (reasonEnabled) {
						if (queryLength is not null) {
							fT_STATUS = queryLength.GetRxBytesAvailable(ref num2);
						}
					}

					if (fT_STATUS != 0) {
						sessionCache.TraceEvent(TraceEventType.Error, 0, "WaitForBytes: FTDI.GetRxBytesAvailable returned error status {0}", fT_STATUS.ToString());
						return false;
					}

					if (num2 < queryID) {
						num = 0;
						bool flag;
						do {
							flag = cancelCount.WaitOne(1000);
							if (queryLength is null) return false;
							if (activeFont > 0) num++;
						} while (!flag && num <= activeFont);

						if (!flag) return false;
					}
				} while (num2 < queryID);
			} catch (Exception ex) {
				sessionCache.TraceEvent(TraceEventType.Error, 0, "WaitForBytes: Exception: " + ex.Message);
				return false;
			}

			return true;
		}

		/// <summary>
		/// Reads exactly activeFont bytes into queryID. Each partial read is copied in after the
		/// bytes already received, with a 1 ms sleep between partial reads. After eleven reads
		/// without the full count it returns false.
		/// </summary>
		private bool CheckForm(byte[] queryID, uint activeFont) {
			try {
				uint num = 0u;
				uint num2 = 0u;
				var array = new byte[activeFont];
				var num3 = 0;
				FTD2XX_NET.FTDI.FT_STATUS fT_STATUS;
				do {
					fT_STATUS = FTDI.FT_STATUS.FT_OTHER_ERROR;
					lock (reasonEnabled) {
						if (queryLength is null) return false;
						fT_STATUS = queryLength.Read(array, activeFont - num2, ref num);
					}

					if (fT_STATUS != 0) {
						sessionCache.TraceEvent(TraceEventType.Error, 0, "ReadBytes: FTDI.Read returned error status {0}", fT_STATUS.ToString());
						return false;
					}

					Array.Copy(array, 0L, queryID, num2, (long)num);
					num2 += num;
					if (num2 != activeFont)
						Thread.Sleep(1);
					num3++;
				} while (num2 < activeFont && num3 <= 10);

				if (num2 < activeFont) return false;
			} catch (Exception ex) {
				sessionCache.TraceEvent(TraceEventType.Error, 0, "ReadBytes: Exception: " + ex.Message);
				return false;
			}

			return true;
		}

		/// <summary>
		/// The third parameter is the wait limit passed to CloneMenu, not the static trace source
		/// of the same name. Bytes are read only once enough of them have queued.
		/// </summary>
		protected bool SaveContext(byte[] queryID, uint activeFont, int sessionCache) {
			if (!CloneMenu(activeFont, sessionCache))
				return false;
			if (!CheckForm(queryID, activeFont))
				return false;

			return true;
		}
	}
}
