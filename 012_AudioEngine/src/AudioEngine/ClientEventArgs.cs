/*
 * Pulls a DSP's stored log text over a connection one block at a time, acknowledges how many
 * blocks arrived, and formats collected logs into a single trace entry. EnableQueue repeats the
 * request until an empty block, an error reply or the block cap ends it. The acknowledgement is
 * sent only when the loop ends through an empty block or an error reply and at least one block was
 * received.
 */
using System;
using System.Diagnostics;
using PRIRORA.AudioEngineLib;
using PRIRORA.Severity;

namespace AudioEngine
{
	internal static class ClientEventArgs
	{
		/// <summary>
		/// Receiving block 644 ends retrieval early, and the partial text is returned without an
		/// acknowledgement.
		/// </summary>
		private const int MaxLogBlocks = 643;

		private static readonly SeverityTraceSource trace = new SeverityTraceSource("DspLogManager", SourceLevels.Information);

		public static string EnableQueue(Connection connection)
		{
			string displayName = connection.DisplayName;
			trace.TraceEvent(TraceEventType.Information, 0, "Requesting logs from {0} DSP", displayName);
			string logs = "";
			uint blockCount = 0u;
			bool finished = false;
			while (!finished)
			{
				TxMessage txMessage = TxMessage.Allocate(14, 128);
				PageCollection response = connection.ViewForm(txMessage, true);
				if (response == null)
				{
					// No response gives callers null rather than the blocks gathered so far, and
					// no acknowledgement is sent.
					return null;
				}
				// An error response is logged and ends the loop, without counting a block.
				if (response.DeploySelection())
				{
					string error = response.JoinTreeNode();
					trace.TraceEvent(TraceEventType.Error, 0, "Receiving logs failed with error from {0} DSP: {1}", displayName, error);
					finished = true;
				}
				else
				{
					string block = response.JoinTreeNode();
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
				PageCollection.RemovePartition(response);
				if (blockCount > MaxLogBlocks)
				{
					trace.TraceEvent(TraceEventType.Error, 0, "{0} DSP: Number of blocks of logs received exceeded maximum", displayName);
					return logs;
				}
			}
			if (blockCount > 0)
			{
				trace.TraceEvent(TraceEventType.Information, 0, "Received {0} block(s) of logs from {1} DSP", blockCount, displayName);
				TxMessage acknowledge = TxMessage.Allocate(15, 128);
				acknowledge.AddUInt(blockCount);
				connection.SendMessage(acknowledge, expectResponse: false);
			}
			else
			{
				trace.TraceEvent(TraceEventType.Information, 0, "{0} DSP has no logs to report", displayName);
			}
			return logs;
		}

		public static void InsertXmlFile(string dspName, string logs)
		{
			if (!string.IsNullOrEmpty(logs))
			{
				// Example: logs "a\nb" from a DSP named Left trace as a header line followed by
				// tab-indented lines for a and b.
				logs = Environment.NewLine + Environment.NewLine + "Archived " + dspName + " DSP Logs:" + Environment.NewLine + "\t" + logs.Replace("\n", Environment.NewLine + "\t");
				trace.TraceEvent(TraceEventType.Error, 0, "{0}", logs);
			}
		}
	}
}
