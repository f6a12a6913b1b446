/*
 * Pulls log text from a DSP one block at a time over a connection, then tells the DSP how many
 * blocks were taken; separately, it writes a given log string into the trace. BuildAssistant
 * repeats GetLogData requests until it gets an empty block, an error reply or passes the block
 * cap. FreeCondition formats whatever string it is given.
 */
using PRIRORA.AudioEngineLib;
using PRIRORA.Severity;

namespace AudioEngine
{
	/// <summary>
	/// Retrieves logs from a DSP and archives them in the log
	/// </summary>
	internal static class ToolboxEventArgs
	{
		/// <summary>
		/// The loop stops once the block count passes this, so at most 644 blocks are kept.
		/// </summary>
		private const int MaxLogBlocks = 643;
		private static readonly SeverityTraceSource trace = new SeverityTraceSource("DspLogManager", System.Diagnostics.SourceLevels.Information);

		public static string BuildAssistant(Connection connection)
		{
			string name = connection.DisplayName;
			trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "Requesting logs from {0} DSP", name);

			string logs = "";
			uint blockCount = 0;
			bool finished = false;

			while (!finished)
			{
				TxMessage txMessage = TxMessage.Allocate((short)DspCommandCode.GetLogData);
				PluginSettings rxMessage = connection.DisableOutline(txMessage, true);
				// A missing reply drops everything gathered so far and returns null, and no delete
				// request is sent.
				if (rxMessage == null)
				{
					return null;
				}

				// An error reply is traced and ends the loop, keeping the blocks received so far.
				if (rxMessage.FormatProject())
				{
					string error = rxMessage.TestMemory();
					trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Receiving logs failed with error from {0} DSP: {1}", name, error);
					finished = true;
				}
				else
				{
					string block = rxMessage.TestMemory();
					// An empty block marks the end of the DSP's logs.
					if (block == "")
					{
						finished = true;
					}
					else
					{
						logs += block;
						blockCount++;
					}
				}

				// Every non-null reply is handed to UpdateServer here, whichever branch ran.
				PluginSettings.UpdateServer(rxMessage);

				// Returning here skips the delete request, so the DSP is not told about any of
				// these blocks.
				if (blockCount > MaxLogBlocks)
				{
					trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "{0} DSP: Number of blocks of logs received exceeded maximum", name);
					return logs;
				}
			}

			if (blockCount > 0)
			{
				trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "Received {0} block(s) of logs from {1} DSP", blockCount, name);

				// Only a run that received blocks sends DeleteLogData, carrying the count of
				// blocks received.
				var txMessage2 = TxMessage.Allocate((short)DspCommandCode.DeleteLogData);
				//Number of blocks of logs received
				txMessage2.AddUInt(blockCount);
				connection.SendMessage(txMessage2, false);
			}
			else
			{
				trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "{0} DSP has no logs to report", name);
			}

			return logs;
		}

		public static void FreeCondition(string dspName, string logs)
		{
			if (string.IsNullOrEmpty(logs)) return;

			// Each "\n" becomes a newline plus a tab, so every log line is indented under a header
			// naming the DSP: "a\nb" gives the header, then "\ta" and "\tb". The result is traced
			// at Error level.
			logs = System.Environment.NewLine + System.Environment.NewLine + "Archived " + dspName + " DSP Logs:" + System.Environment.NewLine + "\t" +
								logs.Replace("\n", System.Environment.NewLine + "\t");
			trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "{0}", logs);
		}
	}
}
