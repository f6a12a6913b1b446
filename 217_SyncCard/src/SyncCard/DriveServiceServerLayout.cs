/*
 * Decodes GPI input messages into twelve numbered on/off states. SelectBookmark rejects null and
 * traces each message, then drops any message whose ExitComponent is not 4. Otherwise its
 * UnregisterAspect bytes go to UpdateInputs, which tests one byte/mask pair from the static table
 * for each input. The resulting collection is handed to the base class's ReplaceDockingPane.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.NetworkTypes.GpioLib;
using PRIRORA.Severity;
using PRIRORA.GpiIO;

namespace SyncCard
{
	sealed class DriveServiceServerLayout : DiskInfo
	{
		public const int activeLock = 12;
		static readonly DeploymentManagerServerLayout[] inputBits;
		readonly SeverityTraceSource trace;

		public override int Index
		{
			get { return 1; }
		}

		public DriveServiceServerLayout(SeverityTraceSource traceSource) : base(activeLock)
		{
			trace = traceSource;
		}

		/// <summary>
		/// Table order gives the input numbering: inputs 1-4 read byte 1 masks 8, 4, 2, 1, and
		/// inputs 5-12 read byte 0 from bit 7 down to bit 0.
		/// </summary>
		static DriveServiceServerLayout()
		{
			var bits = new[]
			{
				new DeploymentManagerServerLayout{ ByteNo = 1, Mask = 8 },
				new DeploymentManagerServerLayout{ ByteNo = 1, Mask = 4 },
				new DeploymentManagerServerLayout{ ByteNo = 1, Mask = 2 },
				new DeploymentManagerServerLayout{ ByteNo = 1, Mask = 1 },
				
				new DeploymentManagerServerLayout{ ByteNo = 0, Mask = 128 },
				new DeploymentManagerServerLayout{ ByteNo = 0, Mask = 64 },
				new DeploymentManagerServerLayout{ ByteNo = 0, Mask = 32 },
				new DeploymentManagerServerLayout{ ByteNo = 0, Mask = 16 },
				
				new DeploymentManagerServerLayout{ ByteNo = 0, Mask = 8 },
				new DeploymentManagerServerLayout{ ByteNo = 0, Mask = 4 },
				new DeploymentManagerServerLayout{ ByteNo = 0, Mask = 2 },
				new DeploymentManagerServerLayout{ ByteNo = 0, Mask = 1 }
			};
			inputBits = bits;
		}

		public void SelectBookmark(LineTreeServerLayout rxMessage)
		{
			if (rxMessage == null)
			{
				throw new ArgumentNullException("rxMessage");
			}
			trace.TraceEvent(TraceEventType.Information, 0, "Got GPI data {0}", rxMessage);
			// Only the length is checked; UpdateInputs then reads bytes 0 and 1 of the data.
			if (rxMessage.ExitComponent != 4)
			{
				trace.TraceEvent(TraceEventType.Warning, 0, "Received invalid length GPI input data {0}", rxMessage);
				return;
			}
			UpdateInputs(rxMessage.UnregisterAspect);
		}

		void UpdateInputs(byte[] data)
		{
			if (data == null)
			{
				trace.TraceEvent(TraceEventType.Warning, 0, "Received null GPI input data");
				return;
			}
			// Input numbers start at 1 and follow table order.
			var number = 1;
			var gpios = new List<Gpio>();
			foreach (var bit in inputBits)
			{
				// Example: data[0] = 0x81 turns on input 5 (mask 128) and input 12 (mask 1), while
				// every input taken from byte 1 stays off if that byte is 0.
				var isSet = (data[bit.ByteNo] & bit.Mask) != 0;
				var state = isSet ? Gpio.State.On : Gpio.State.Off;
				gpios.Add(new Gpio(number, state));
				number += 1;
			}
			base.ReplaceDockingPane(new GpioCollection(gpios));
		}
	}
}
