/*
 * Represents a control whose display, message and prepare calls are forwarded to the assigner
 * service, tagged with the subscriber's CleanAddin and the function handle. The handles and
 * subscriber are fixed at construction until HideStore clears them. Display and Prepare keep the
 * arguments the service hands back so Show and ClearConnection can report them.
 */
using System;
using System.Globalization;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace PRIRORA.Assigner
{
	internal class ContextHelperServerLayout : AssignableControl
	{
	    private static readonly SeverityTraceSource trace = new SeverityTraceSource("ProxyAssignerControl", true);
		/// <summary>
		/// Marker written into both handles by HideStore.
		/// </summary>
		public const int previousFilter = -2;

		private int functionHandle;
		private int controlHandle;
		private PathLoaderServerLayout subscriber;
		private ValueEventArgs lastDisplay;
		private PrepareEventArgs lastPrepare;

		public ContextHelperServerLayout(string name, AssignerRegularity tests, int regular, int index, int controlHandle, int functionHandle, PathLoaderServerLayout subscriber)
			: base(name, tests, regular, index)
		{
			this.functionHandle = functionHandle;
			this.subscriber = subscriber;
			this.controlHandle = controlHandle;
		}

		public int CloseAssistant
		{
			get { return controlHandle; }
		}

		public int EnableGroup
		{
			get { return functionHandle; }
		}

		/// <summary>
		/// Clears the handles and drops the subscriber and cached results, after which ToString
		/// reports "Null subscriber!".
		/// </summary>
		public void HideStore()
		{
			functionHandle = previousFilter;
			controlHandle = previousFilter;
			subscriber = null;
			lastDisplay = null;
			lastPrepare = null;
		}

		public override void Display(ValueEventArgs e)
		{
			if (ExtractConfig)
			{
				// The arguments are passed by ref, so the value cached next is whatever the
				// service leaves in e, not necessarily the caller's object.
				AssignerLib.Assigner.TheAssigner.Service.RebuildReference(
					subscriber.CleanAddin, functionHandle, ref e);
				lastDisplay = e;
			}
			else
			{
				trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Display: No function assigned!");
			}
		}

		/// <summary>
		/// True until both a Display and a Prepare have been forwarded since construction or the
		/// last HideStore.
		/// </summary>
		internal bool ClearConnection()
		{
			return lastDisplay == null || lastPrepare == null;
		}

		public override void DisplayMessage(MsgEventArgs m)
		{
			// Unlike Display, AllDisplayMessage and Prepare, nothing is traced when ExtractConfig
			// is false.
			if (ExtractConfig)
			{
				AssignerLib.Assigner.TheAssigner.Service.BuildSymbol(subscriber.CleanAddin, functionHandle, m);
			}
		}

		public override void AllDisplayMessage(MsgEventArgs m)
		{
			if (ExtractConfig)
			{
				AssignerLib.Assigner.TheAssigner.Service.SaveEditor(subscriber.CleanAddin, functionHandle, m);
			}
			else
			{
				trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "AllDisplayMessage: No function assigned!");
			}
		}

		public override void Prepare(PrepareEventArgs e)
		{
			if (ExtractConfig)
			{
				// Prepare is the only forward that also carries the control handle.
				AssignerLib.Assigner.TheAssigner.Service.DisposeEmulator(
					subscriber.CleanAddin, functionHandle, controlHandle, ref e);
				lastPrepare = e;
			}
			else
			{
				trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Prepare: No function assigned!");
			}
		}

		public override void Show(string preamble)
		{
			base.Show(preamble);
			Console.WriteLine("{0}Function handle: {1}", preamble, functionHandle);
			Console.WriteLine("{0}Control handle: {1}", preamble, controlHandle);
			if (lastPrepare == null)
				Console.WriteLine("{0}Last returned prepare is NULL.", preamble);
			else
			{
				Console.WriteLine("{0}Last returned prepare data:", preamble);
				Console.WriteLine("{0}  {1}", preamble, lastPrepare);
			}
			if (lastDisplay == null)
				Console.WriteLine("{0}Last returned display is NULL.", preamble);
			else
			{
				Console.WriteLine("{0}Last returned display data:", preamble);
				Console.WriteLine("{0}  {1}", preamble, lastDisplay);
			}
			Console.WriteLine("{0}Subscriber: {1}", preamble, subscriber);
		}

		public override string ToString()
		{
			return base.ToString()
				+ " Instance: " + (subscriber != null ? subscriber.CleanAddin.CopyEmulator.ToString(CultureInfo.InvariantCulture) : "Null subscriber!")
				+ " FunHan: " + functionHandle
				+ " ConHan: " + controlHandle;
		}
	}
}
