/*
 * Decodes received input data into twelve Gpio states and passes them as a GpioCollection to the
 * AssistantStreamRegistryTree base through AddReference. SortDeployment rejects a null message and
 * any message whose length is not 4. It then passes the data to ProcessInputData, which reads
 * bytes 0 and 1 through the static inputBitMap.
 */
namespace SyncCard
{
	using PRIRORA.GpiIO;
	using PRIRORA.NetworkTypes.GpioLib;
	using PRIRORA.Severity;
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;

	internal sealed class NodeProviderRegistryTree : AssistantStreamRegistryTree
	{
		public const int currentKeywordsAndcancelInitialized = 12;

		private static readonly TemplateInvokerRegistryTree[] inputBitMap;

		private readonly SeverityTraceSource traceSource;

		public override int Index
		{
			get
			{
				return 1;
			}
		}

		static NodeProviderRegistryTree()
		{
			// Entry i gives the byte and bit for input i+1: inputs 1 to 4 read bits 0x08 down to
			// 0x01 of byte 1, and inputs 5 to 12 read bits 0x80 down to 0x01 of byte 0.
			TemplateInvokerRegistryTree[] bits = new TemplateInvokerRegistryTree[12];
			bits[0] = new TemplateInvokerRegistryTree { ByteNo = 1, Mask = 8 };
			bits[1] = new TemplateInvokerRegistryTree { ByteNo = 1, Mask = 4 };
			bits[2] = new TemplateInvokerRegistryTree { ByteNo = 1, Mask = 2 };
			bits[3] = new TemplateInvokerRegistryTree { ByteNo = 1, Mask = 1 };
			bits[4] = new TemplateInvokerRegistryTree { ByteNo = 0, Mask = 128 };
			bits[5] = new TemplateInvokerRegistryTree { ByteNo = 0, Mask = 64 };
			bits[6] = new TemplateInvokerRegistryTree { ByteNo = 0, Mask = 32 };
			bits[7] = new TemplateInvokerRegistryTree { ByteNo = 0, Mask = 16 };
			bits[8] = new TemplateInvokerRegistryTree { ByteNo = 0, Mask = 8 };
			bits[9] = new TemplateInvokerRegistryTree { ByteNo = 0, Mask = 4 };
			bits[10] = new TemplateInvokerRegistryTree { ByteNo = 0, Mask = 2 };
			bits[11] = new TemplateInvokerRegistryTree { ByteNo = 0, Mask = 1 };
			NodeProviderRegistryTree.inputBitMap = bits;
		}

		public NodeProviderRegistryTree(SeverityTraceSource traceSource) : base(12)
		{
			this.traceSource = traceSource;
		}

		private void ProcessInputData(byte[] data)
		{
			if (data == null)
			{
				this.traceSource.TraceEvent(TraceEventType.Warning, 0, "Received null GPI input data");
				return;
			}
			// Gpio numbers start at 1 and follow table order, giving 1 to 12.
			int number = 1;
			List<Gpio> gpios = new List<Gpio>();
			TemplateInvokerRegistryTree[] bits = NodeProviderRegistryTree.inputBitMap;
			for (int i = 0; i < (int)bits.Length; i++)
			{
				TemplateInvokerRegistryTree bit = bits[i];
				// A set bit means Closed. For example, data {0x80, 0x08, 0, 0} makes inputs 1 and
				// 5 Closed and leaves the rest Open.
				bool isClear = (data[bit.ByteNo] & bit.Mask) == 0;
				Gpio.State state = (!isClear ? Gpio.State.Closed : Gpio.State.Open);
				gpios.Add(new Gpio(number, state));
				number++;
			}
			base.AddReference(new GpioCollection(gpios));
		}

		public void SortDeployment(FunctionListRegistryTree rxMessage)
		{
			if (rxMessage == null)
			{
				throw new ArgumentNullException("rxMessage");
			}
			this.traceSource.TraceEvent(TraceEventType.Information, 0, "Got GPI data {0}", new object[] { rxMessage });
			// This length check is what keeps the reads of bytes 0 and 1 in ProcessInputData
			// inside the array.
			if (rxMessage.CopyNetwork != 4)
			{
				this.traceSource.TraceEvent(TraceEventType.Warning, 0, "Received invalid length GPI input data {0}", new object[] { rxMessage });
				return;
			}
			this.ProcessInputData(rxMessage.DeleteSolution);
		}
	}
}
