/*
 * Turns the twelve output states held by the BuilderConverterRegistryTree base into a four-byte
 * payload and sends it. CloseDatabase packs base.States through the static outputBitMap and wraps
 * the bytes in a MenuStreamStubLoader. It then traces the message, hands it to the sendMessage
 * delegate given at construction and releases it with SplitStub.
 */
namespace SyncCard
{
	using PRIRORA.GpiIO;
	using PRIRORA.NetworkTypes.GpioLib;
	using PRIRORA.Severity;
	using System;
	using System.Diagnostics;
	using System.Linq;

	internal sealed class DialogServiceRegistryTree : BuilderConverterRegistryTree
	{
		/// <summary>
		/// The count 12 is also written as a literal in the table size, the base constructor call,
		/// the length check and the packing loop, so all of these must change together.
		/// </summary>
		public const int currentQueryAndcancelInitialized = 12;

		private static readonly TemplateInvokerRegistryTree[] outputBitMap;

		private readonly SeverityTraceSource traceSource;

		private readonly Func<MenuStreamStubLoader, bool> sendMessage;

		public override int Index
		{
			get
			{
				return 1;
			}
		}

		static DialogServiceRegistryTree()
		{
			// Entry i gives the byte and bit for output i+1: outputs 1 to 8 use bits 0x01 to 0x80
			// of byte 2, and outputs 9 to 12 use bits 0x01 to 0x08 of byte 1.
			TemplateInvokerRegistryTree[] bits = new TemplateInvokerRegistryTree[12];
			bits[0] = new TemplateInvokerRegistryTree { ByteNo = 2, Mask = 1 };
			bits[1] = new TemplateInvokerRegistryTree { ByteNo = 2, Mask = 2 };
			bits[2] = new TemplateInvokerRegistryTree { ByteNo = 2, Mask = 4 };
			bits[3] = new TemplateInvokerRegistryTree { ByteNo = 2, Mask = 8 };
			bits[4] = new TemplateInvokerRegistryTree { ByteNo = 2, Mask = 16 };
			bits[5] = new TemplateInvokerRegistryTree { ByteNo = 2, Mask = 32 };
			bits[6] = new TemplateInvokerRegistryTree { ByteNo = 2, Mask = 64 };
			bits[7] = new TemplateInvokerRegistryTree { ByteNo = 2, Mask = 128 };
			bits[8] = new TemplateInvokerRegistryTree { ByteNo = 1, Mask = 1 };
			bits[9] = new TemplateInvokerRegistryTree { ByteNo = 1, Mask = 2 };
			bits[10] = new TemplateInvokerRegistryTree { ByteNo = 1, Mask = 4 };
			bits[11] = new TemplateInvokerRegistryTree { ByteNo = 1, Mask = 8 };
			DialogServiceRegistryTree.outputBitMap = bits;
		}

		public DialogServiceRegistryTree(SeverityTraceSource traceSource, Func<MenuStreamStubLoader, bool> sendMessage) : base(12)
		{
			this.traceSource = traceSource;
			this.sendMessage = sendMessage;
		}

		protected override void CloseDatabase()
		{
			byte[] data = DialogServiceRegistryTree.PackOutputStates(base.States);
			MenuStreamStubLoader message = MenuStreamStubLoader.ListMemory(3);
			message.InsertConfig(data, 0, 4);
			message.SearchComponent();
			this.traceSource.TraceEvent(TraceEventType.Information, 0, "Sending GPIO message {0}", new object[] { message });
			this.sendMessage(message);
			MenuStreamStubLoader.SplitStub(message);
		}

		private static byte[] PackOutputStates(GpioCollection outputCollection)
		{
			byte[] data = new byte[4];
			var gpios = outputCollection.GpioList;
			// Fewer than 12 entries throws ArgumentException, and entries past the twelfth are
			// ignored.
			if (gpios.Count < 12)
			{
				throw new ArgumentException("Collection does not contain enough elements", "outputCollection");
			}
			for (int i = 0; i < 12; i++)
			{
				// Only Closed sets a bit, so bytes 0 and 3 always stay zero. For example, with
				// outputs 1 and 9 closed the result is {0x00, 0x01, 0x01, 0x00}.
				if (gpios[i].Status == Gpio.State.Closed)
				{
					data[DialogServiceRegistryTree.outputBitMap[i].ByteNo] = (byte)(data[DialogServiceRegistryTree.outputBitMap[i].ByteNo] | DialogServiceRegistryTree.outputBitMap[i].Mask);
				}
			}
			return data;
		}
	}
}
