/*
 * Sends the twelve GPIO output states to the hardware. When the base class calls OrderXmlFile, it
 * packs base.States into a 4-byte buffer with the static bit table and copies that buffer into a
 * message from EditorSetServerLayout.ProcessTextFile(3). It then calls TestPath, traces the
 * message and passes it to the injected send delegate. Finally it hands the message to
 * DeployAspect.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using PRIRORA.NetworkTypes.GpioLib;
using PRIRORA.Severity;
using PRIRORA.GpiIO;

namespace SyncCard
{
	sealed class IconManagerServerLayout : CommandToken
	{
		public const int firstLockAndsyncObjectCache = 12;
		static readonly DeploymentManagerServerLayout[] outputBits;
		readonly SeverityTraceSource trace;
		readonly Func<EditorSetServerLayout, bool> sendMessage;

		public override int Index
		{
			get { return 1; }
		}

		public IconManagerServerLayout(SeverityTraceSource traceSource, Func<EditorSetServerLayout, bool> send) : base(firstLockAndsyncObjectCache)
		{
			trace = traceSource;
			sendMessage = send;
		}

		static IconManagerServerLayout()
		{
			// Output 1-8 map to byte 2 bits 0 to 7, and outputs 9-12 map to byte 1 bits 0 to 3.
			// Bytes 0 and 3 of the packed buffer are never set.
			var bits = new[]
			{
				new DeploymentManagerServerLayout{ ByteNo = 2, Mask = 1 },
				new DeploymentManagerServerLayout{ ByteNo = 2, Mask = 2 },
				new DeploymentManagerServerLayout{ ByteNo = 2, Mask = 4 },
				new DeploymentManagerServerLayout{ ByteNo = 2, Mask = 8 },
				new DeploymentManagerServerLayout{ ByteNo = 2, Mask = 16 },
				new DeploymentManagerServerLayout{ ByteNo = 2, Mask = 32 },
				new DeploymentManagerServerLayout{ ByteNo = 2, Mask = 64 },
				new DeploymentManagerServerLayout{ ByteNo = 2, Mask = 128 },
				new DeploymentManagerServerLayout{ ByteNo = 1, Mask = 1 },
				new DeploymentManagerServerLayout{ ByteNo = 1, Mask = 2 },
				new DeploymentManagerServerLayout{ ByteNo = 1, Mask = 4 },
				new DeploymentManagerServerLayout{ ByteNo = 1, Mask = 8 }
			};
			outputBits = bits;
		}

		protected override void OrderXmlFile()
		{
			var data = PackOutputs(base.States);
			var message = EditorSetServerLayout.ProcessTextFile(3);
			// The whole 4-byte buffer is copied from offset 0.
			message.FindStore(data, 0, (byte)data.Length);
			message.TestPath();
			trace.TraceEvent(TraceEventType.Information, 0, "Sending GPIO message {0}", message);
			sendMessage(message);
			// The message is passed to DeployAspect after the send and is not used again. The
			// delegate's bool result is not checked.
			EditorSetServerLayout.DeployAspect(message);
		}

		static byte[] PackOutputs(GpioCollection outputCollection)
		{
			var gpios = outputCollection.GpioList;
			// With fewer than 12 states this throws before anything is sent; any states beyond the
			// twelfth are ignored.
			if (gpios.Count < firstLockAndsyncObjectCache)
			{
				throw new ArgumentException("Collection does not contain enough elements", "outputCollection");
			}
			byte[] data;
			int i;
			var buffer = new byte[4];
			data = buffer;
			for (i = 0; i < firstLockAndsyncObjectCache; i++)
			{
				if (gpios[i].Status == Gpio.State.On)
				{
					// Example: with outputs 1 and 9 on, index 0 sets byte 2 mask 1 and index 8
					// sets byte 1 mask 1, giving {0x00, 0x01, 0x01, 0x00}.
					data[outputBits[i].ByteNo] |= outputBits[i].Mask;
				}
			}
			return data;
		}
	}
}
