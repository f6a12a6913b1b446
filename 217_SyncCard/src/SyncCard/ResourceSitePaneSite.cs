/*
 * Writes twelve GPI output states to the hardware. When the base class calls CopyCommand,
 * Serialize packs the current States into a 4-byte payload using the static bit map. That payload
 * is copied into a message obtained from ComponentLayoutPaneSite, traced and sent through the
 * delegate given at construction. The message is then released through ClearTextFile.
 */
using System;
using System.Diagnostics;
using PRIRORA.GpiIO;
using PRIRORA.RoutingEngine;
using PRIRORA.Severity;
using PRIRORA.NetworkTypes.GpioLib;

namespace SyncCard
{
	/// <summary>
	/// Represents a service that writes GPIs to hardware.
	/// </summary>
	internal sealed class ResourceSitePaneSite : MemoryProvider
	{
		#region Constants

		/// <summary>
		/// Number of GPI outputs; it sizes the bit map, bounds the loop in Serialize and is passed
		/// to the base constructor.
		/// </summary>
		public const int nextWindow = 12;

		#endregion

		#region Fields

		private static readonly DockingPaneLoaderPaneSite[] gpoBitMap;
		private readonly SeverityTraceSource traceSource;
		private readonly Func<ComponentLayoutPaneSite, bool> sendMessage;

		#endregion

		#region Constructor and Destructor

		public ResourceSitePaneSite(SeverityTraceSource traceSource, Func<ComponentLayoutPaneSite, bool> sendMessage) : base(nextWindow)
		{
			this.traceSource = traceSource;
			this.sendMessage = sendMessage;
		}

		/// <summary>
		/// Entry i gives the byte and bit of output i + 1: outputs 1 to 8 are bits 0 to 7 of byte
		/// 2, and outputs 9 to 12 are bits 0 to 3 of byte 1, so bytes 0 and 3 are never set.
		/// </summary>
		static ResourceSitePaneSite()
		{
			DockingPaneLoaderPaneSite[] map = new DockingPaneLoaderPaneSite[nextWindow];
			map[0] = new DockingPaneLoaderPaneSite { ByteNo = 2, Mask = 1 };
			map[1] = new DockingPaneLoaderPaneSite { ByteNo = 2, Mask = 2 };
			map[2] = new DockingPaneLoaderPaneSite { ByteNo = 2, Mask = 4 };
			map[3] = new DockingPaneLoaderPaneSite { ByteNo = 2, Mask = 8 };
			map[4] = new DockingPaneLoaderPaneSite { ByteNo = 2, Mask = 16 };
			map[5] = new DockingPaneLoaderPaneSite { ByteNo = 2, Mask = 32 };
			map[6] = new DockingPaneLoaderPaneSite { ByteNo = 2, Mask = 64 };
			map[7] = new DockingPaneLoaderPaneSite { ByteNo = 2, Mask = 128 };
			map[8] = new DockingPaneLoaderPaneSite { ByteNo = 1, Mask = 1 };
			map[9] = new DockingPaneLoaderPaneSite { ByteNo = 1, Mask = 2 };
			map[10] = new DockingPaneLoaderPaneSite { ByteNo = 1, Mask = 4 };
			map[11] = new DockingPaneLoaderPaneSite { ByteNo = 1, Mask = 8 };
			gpoBitMap = map;
		}

		#endregion

		#region Properties

		public override int AttachPackage
		{
			get { return 1; }
		}

		#endregion

		#region Protected methods

		/// <inheritdoc />
		protected override void CopyCommand()
		{
			var data = Serialize(States);
			var message = ComponentLayoutPaneSite.ShowDockingPane(3);
			message.UncheckBuilder(data, 0, 4);
			message.SearchPackage();

			traceSource.TraceEvent(TraceEventType.Information, 0, "Sending GPIO message {0}", message);
			sendMessage(message);
			ComponentLayoutPaneSite.ClearTextFile(message);
		}

		/// <summary>
		/// Encodes the GPI output states into a message payload.
		/// </summary>
		/// <param name="states">State of the GPI outputs.</param>
		/// <returns>Encoded serialized message in the form of a Byte array.</returns>
		private static byte[] Serialize(GpioCollection states)
		{
			var outputCollection = states.GpioList;
			// Fewer than 12 entries throws; any entries past the twelfth are ignored.
			if (outputCollection.Count < nextWindow)
			{
				throw new ArgumentException("Collection does not contain enough elements", "outputCollection");
			}

			byte[] serialized = new byte[4];
			for (int index = 0; index < nextWindow; index++)
			{
				if (outputCollection[index].Status == Gpio.State.High)
				{
					// Example: with only outputs 1 and 9 High, byte 2 gets mask 1 and byte 1 gets
					// mask 1, giving {0x00, 0x01, 0x01, 0x00}.
					serialized[gpoBitMap[index].ByteNo] |= gpoBitMap[index].Mask;
				}
			}

			return serialized;
		}

		#endregion
	}
}
