/*
 * Stands in for a function that lives behind a remote client: input sent to it is forwarded
 * through the client's RemoveResource using the control handle, and prepare and display data
 * coming back are checked against the client's sequence numbers before being used. The control
 * handle starts as -1, meaning none yet, and is set through ShowPlugin. EditDirectory detaches the
 * object by setting both handles to -2 and dropping the client. Display data is forwarded to
 * controls only after UpdateStub has stored prepare data.
 */
using System;
using System.Text;
using PRIRORA.NetworkTypes;
using PRIRORA.AssignerLib;
using PRIRORA.Severity;

namespace PRIRORA.Assigner
{
	internal class FileServerLayout : AssignableFunction
	{
		/// <summary>
		/// Value of controlHandle when no control handle has been set.
		/// </summary>
		public const int lastUserDataAndsyncObjectCache = -1;

		/// <summary>
		/// Value written into both handles by EditDirectory.
		/// </summary>
		public const int nodeIDAndsyncObjectCache = -2;

        private static readonly SeverityTraceSource trace = new SeverityTraceSource("ProxyAssignerFunction", true);

		private XmlFileTreeServerLayout client;

		private int functionHandle;

		/// <summary>
		/// Set by FormatReference; nothing in this class clears it.
		/// </summary>
		private bool marked;

		private int controlHandle = lastUserDataAndsyncObjectCache;

		public FileServerLayout(FunctionId functionId, int functionHandle, XmlFileTreeServerLayout client)
			: base(functionId, null)
		{
			this.client = client;
			this.functionHandle = functionHandle;
		}

		public void FormatReference()
		{
			marked = true;
		}

		public bool InsertConfig()
		{
			return marked;
		}

		public void EditDirectory()
		{
			controlHandle = nodeIDAndsyncObjectCache;
			functionHandle = nodeIDAndsyncObjectCache;
			client = null;
		}

		/// <summary>
		/// Both handles are always compared, so a double mismatch produces two trace entries; the
		/// result is true only if both match.
		/// </summary>
		public bool DisposeDialog(int expectedFunctionHandle, int expectedControlHandle)
		{
			bool show = true;
			if (functionHandle != expectedFunctionHandle)
			{
				trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "CheckHadTheseFunctionAndControlHandles: Function handle different. Had {0} not {1}", functionHandle, expectedFunctionHandle);
				show = false;
			}
			if (controlHandle != expectedControlHandle)
			{
				trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "CheckHadTheseFunctionAndControlHandles: Control handle different. Had {0} not {1}", controlHandle, expectedControlHandle);
				show = false;
			}
			return show;
		}

		internal int ExtractPartition
		{
			get { return functionHandle; }
		}

		internal int ShowPlugin
		{
			get { return controlHandle; }
			// Accepts only handles of 101 or more, or -1 to clear; -2 is rejected. Changing from
			// one set handle to a different one is traced but still applied: with 150 stored,
			// setting 160 logs an error and stores 160, while setting 50 logs an error and leaves
			// 150.
			set
			{
				if (value >= 101 || value == lastUserDataAndsyncObjectCache)
				{
					if (controlHandle != lastUserDataAndsyncObjectCache && value != controlHandle)
					{
						trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Unexpected change of control handle to {0} for {1}", value, this);
					}

					controlHandle = value;
				}
				else
				{
					trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Attempt to set control handle to an invalid value {0} for control {1}", value, this);
				}
			}
		}

		internal void PrintBuilder()
		{
			controlHandle = lastUserDataAndsyncObjectCache;
		}

		internal void SearchResource(int newFunctionHandle)
		{
			functionHandle = newFunctionHandle;
		}

		public override void Show(string preamble)
		{
			base.Show(preamble);
			Console.WriteLine("{0}Function handle: {1}", preamble, functionHandle);
			Console.WriteLine("{0}Control handle: {1}", preamble, controlHandle);
			if (client == null)
				Console.WriteLine("{0}Client is NULL!", preamble);
			else
				Console.WriteLine("{0}Client: {1}", preamble, client);
		}

		private void SendInput(ValueEventArgs value)
		{
			try
			{
				// With no control handle there is nowhere to send, so the input is dropped with a
				// warning; any exception from the send is also swallowed and traced.
				if (controlHandle != lastUserDataAndsyncObjectCache)
				{
					client.RemoveResource.SendProxyInputBatch(controlHandle, value);
				}
				else
				{
					trace.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0, "Can't input for function [{0}]", this);
				}
			}
			catch (Exception)
			{
				trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "ProxyAssignerFunction cannot send!");
			}
		}

		protected internal override void Input(ValueEventArgs e)
		{
			SendInput(e);
		}

		public override string ToString()
		{
			StringBuilder displayableStr = new StringBuilder(base.ToString());
			displayableStr.Append(" ");
			displayableStr.Append(client != null ? client.RemoveResource.ServerLocationFromClient.ToString() : "Expired");
			displayableStr.Append(" CH:").Append(controlHandle).Append(" FH:").Append(functionHandle);
			displayableStr.Append(" PrD:").Append(PrepareData == null ? "N" : "Y");
			displayableStr.Append(" LDV:").Append(LastDisplayedValue == null ? "N" : "Y");
			return displayableStr.ToString();
		}

		/// <summary>
		/// Passing checkSequence false stores the prepare data without a sequence check. Controls
		/// are prepared without a display call, and only when a control handle is set.
		/// </summary>
		public void UpdateStub(PrepareEventArgs prepare, bool checkSequence = true)
		{
			if (checkSequence)
			{
				client.RemoveResource.CheckSequence(prepare.SequenceNo);
			}
			PrepareData = prepare;

			if (controlHandle != lastUserDataAndsyncObjectCache)
			{
				PrepareAllControls(PrepareDisplayAction.DontCallDisplay);
			}
			else
			{
				trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Got prepare data but no control handle for {0}", this);
			}
		}

		/// <summary>
		/// The function counts as ready once any prepare data has been stored.
		/// </summary>
		protected override bool FunctionReady()
		{
			return PrepareData != null;
		}

		public override void SendToDisplays(ValueEventArgs e)
		{
			// Check sequence
			client.RemoveResource.CheckSequence(e.SequenceNo);

			if (PrepareData != null)
			{
				base.SendToDisplays(e);
			}
			else
			{
				trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Call to display but never prepared for {0}", this);
			}
		}

		public void SelectXmlFile(AssignerArgs args)
		{
			// Check sequence is in order
			client.RemoveResource.CheckSequence(args.SequenceNo);
		}

		/// <summary>
		/// True while no prepare data has been stored, the inverse of FunctionReady.
		/// </summary>
		public bool CheckToolbar()
		{
			return PrepareData == null;
		}

		internal override void QuoteServer()
		{
			// Runs only when CloseTemplate is exactly 1, not for larger values.
			if (CloseTemplate == 1)
			{
				client.RebuildCondition(this);
			}
		}

		internal override void ExtractConnection()
		{
			// Runs only when CloseTemplate has reached exactly 0.
			if (CloseTemplate == 0)
			{
				client.CloseWindow(this);
			}
		}
	}
}
