/*
 * Pulls log text from a DSP connection block by block and writes archived logs to the trace
 * output. AttachConnection repeats a request-and-reply cycle until a reply carries an empty log,
 * appending each non-empty block as it arrives. Afterward it acknowledges how many blocks it
 * received with a second message. DeployControl puts such text under a heading and traces it.
 */
using System;
using PRIRORA.AudioEngineLib;
using PRIRORA.Severity;
using System.Diagnostics;

namespace AudioEngine
{
	/// <summary>
	/// This class is used to retrieve the logs from the local DSP only
	/// and to write them to the trace output
	/// </summary>
	internal static class StubDictionary
	{
		/// <summary>
		/// Cap on replies. The loop stops once blocks plus errors pass it, that is after 644
		/// replies, and returns the partial text without sending an acknowledgement.
		/// </summary>
		private const int MaxLogBlocks = 643;
		private static readonly SeverityTraceSource Tracer = new SeverityTraceSource("DspLogManager", SourceLevels.Information);
		//Method to receive the logs from the local DSP
		public static string AttachConnection(Connection connection)
		{
			String serial = connection.DisplayName;
			Tracer.TraceEvent( TraceEventType.Information, 0, "Requesting logs from {0} DSP", serial );
			String resultCode = "";
			uint numBlocks = 0;
			uint numErrors = 0;
			bool finished = false;
			while (!finished)
			{
				TxMessage msg = TxMessage.Allocate(14, 128);

                TemplateEditor reply = connection.OpenIcon(msg, true);
				// A missing reply discards any text gathered so far and returns null.
				if (reply == null)
				{
					return null;
				}
				// Error replies count toward the cap but not toward the acknowledged block count.
				if (reply.ViewPackage())
				{
					String error = reply.ClearBitmap();
					numErrors++;
					Tracer.TraceEvent( TraceEventType.Error, 0, "Receiving logs failed with error from {0} DSP: {1}", serial, error );
				}
				else
				{
					String log = reply.ClearBitmap();
					if (log == "")
					{
						finished = true;
					}
					else
					{
						resultCode += log;
						numBlocks++;
					}
				}
				// Each reply is released here before the next request is sent.
				TemplateEditor.UncheckResource(reply);
				if (numBlocks + numErrors > MaxLogBlocks)
				{
					Tracer.TraceEvent( TraceEventType.Error, 0, "{0} DSP: Number of blocks of logs received exceeded maximum", serial );
					return resultCode;
				}
			}

			if (numBlocks > 0)
			{
				Tracer.TraceEvent( TraceEventType.Information, 0, "Received {0} block(s) of logs from {1} DSP", numBlocks, serial );
				TxMessage msg = TxMessage.Allocate(15, 128);
				msg.AddUInt(numBlocks);
				connection.SendMessage(msg, false);
			}
			else
			{
				Tracer.TraceEvent( TraceEventType.Information, 0, "{0} DSP has no logs to report", serial );
			}

			return resultCode;
		}
		
        //Method to write the logs to the trace output
		public static void DeployControl(string deviceName, string logs)
		{
			if (String.IsNullOrEmpty(logs))
			{
				return;
			}

			// Every newline is followed by a tab, so each log line sits indented under the
			// heading.
			logs = Environment.NewLine + Environment.NewLine + "Archived " + deviceName + " DSP Logs:" + Environment.NewLine + "\t" +
				logs.Replace("\n", Environment.NewLine + "\t");

			Tracer.TraceEvent( TraceEventType.Error, 0, "{0}", logs );
		}
	}
}
