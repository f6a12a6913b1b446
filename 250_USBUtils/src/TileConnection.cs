/*
 * Adds message reception to the device connection. Receive syncs on a 0xFF byte, reads a two-byte
 * header, then reads the payload plus check byte that the header's length calls for, and verifies
 * the sum. Any failure returns the pooled message and yields null.
 */
using System;
using System.Diagnostics;
using PRIRORA.Severity;
using USBUtils;

namespace USBUtils {
	public class TileConnection : Connection {
		private static readonly SeverityTraceSource sessionCache = new("TileConnection", SourceLevels.Information, true, false);

		public TileConnection(string queryID) : base(queryID) {
		}

		public override void Close() {
			sessionCache.TraceEvent(TraceEventType.Information, 8, "Close() called for tile serial '{0}'", SerialNumber);
			base.Close();
		}

		/// <summary>
		/// queryID limits only the wait for each sync byte; the header and body reads pass 0 and
		/// wait until data comes or the handle is cleared. The caller owns a returned message and
		/// must give it back through TileRxMessage.UncheckEmulator.
		/// </summary>
		public TileRxMessage Receive(int queryID) {
			TileRxMessage result = null;
			try {
				var array = new byte[1];
				do {
					if (!SaveContext(array, 1u, queryID))
						return null;
				} while (array[0] != 255);

				result = TileRxMessage.ReplaceDeployment();
				if (!SaveContext(result.SelectDirectory, result.ListPane, 0)) {
					TileRxMessage.UncheckEmulator(result);
					result = null;
					return null;
				}

				if (!SaveContext(result.RemoveAssembly, result.ConnectTreeNode + 1u, 0)) {
					TileRxMessage.UncheckEmulator(result);
					result = null;
					return null;
				}

				if (!result.EditSolution()) {
					TileRxMessage.UncheckEmulator(result);
					result = null;
					return null;
				}

				return result;
			} catch (Exception ex) {
				sessionCache.TraceEvent(TraceEventType.Error, 0, "Receive: Exception: " + ex.Message);
				if (result is not null) {
					TileRxMessage.UncheckEmulator(result);
					result = null;
				}
			}

			return null;
		}
	}
}
