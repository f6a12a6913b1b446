/*
 * Turns a received GPI input message into twelve GPI states and passes them on as one collection.
 * ViewPlugin checks the message and its length, then ProcessGpiData reads each state from the
 * payload through the static bit map and hands the collection to ViewSolution of the base class.
 * The static constructor builds the map once for all instances. Bad input is traced as a warning
 * and dropped, not thrown.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.GpiIO;
using PRIRORA.Severity;
using PRIRORA.NetworkTypes.GpioLib;

namespace SyncCard
{
	/// <summary>
	/// Represents an object that handles call to GpiConnection.DataReceived.
	/// </summary>
	internal sealed class FunctionDesignerPaneSite : PageService
	{
		#region Constants

		/// <summary>
		/// Number of GPI inputs; it sizes the bit map and is passed to the base constructor.
		/// </summary>
		public const int previousSession = 12;

		#endregion

		#region Fields

		private static readonly DockingPaneLoaderPaneSite[] gpiBitMap;
		private readonly SeverityTraceSource traceSource;

		#endregion

		#region Constructor and Destructor

		public FunctionDesignerPaneSite(SeverityTraceSource traceSource) : base(previousSession)
		{
			this.traceSource = traceSource;
		}

		/// <summary>
		/// Entry i gives the byte and bit of GPI i + 1: GPIs 1 to 4 are bits 3 to 0 of byte 1, and
		/// GPIs 5 to 12 are bits 7 to 0 of byte 0.
		/// </summary>
		static FunctionDesignerPaneSite()
		{
			DockingPaneLoaderPaneSite[] map = new DockingPaneLoaderPaneSite[previousSession];
			map[0] = new DockingPaneLoaderPaneSite { ByteNo = 1, Mask = 8 };
			map[1] = new DockingPaneLoaderPaneSite { ByteNo = 1, Mask = 4 };
			map[2] = new DockingPaneLoaderPaneSite { ByteNo = 1, Mask = 2 };
			map[3] = new DockingPaneLoaderPaneSite { ByteNo = 1, Mask = 1 };
			map[4] = new DockingPaneLoaderPaneSite { ByteNo = 0, Mask = 128 };
			map[5] = new DockingPaneLoaderPaneSite { ByteNo = 0, Mask = 64 };
			map[6] = new DockingPaneLoaderPaneSite { ByteNo = 0, Mask = 32 };
			map[7] = new DockingPaneLoaderPaneSite { ByteNo = 0, Mask = 16 };
			map[8] = new DockingPaneLoaderPaneSite { ByteNo = 0, Mask = 8 };
			map[9] = new DockingPaneLoaderPaneSite { ByteNo = 0, Mask = 4 };
			map[10] = new DockingPaneLoaderPaneSite { ByteNo = 0, Mask = 2 };
			map[11] = new DockingPaneLoaderPaneSite { ByteNo = 0, Mask = 1 };
			gpiBitMap = map;
		}

		#endregion

		#region Properties

		public override int AttachPackage
		{
			get { return 1; }
		}

		#endregion

		#region Public methods

		public void ViewPlugin(ProjectTypePaneSite rxMessage)
		{
			if (rxMessage == null)
			{
				throw new ArgumentNullException("rxMessage");
			}

			traceSource.TraceEvent(TraceEventType.Information, 0, "Got GPI data {0}", rxMessage);

			// Only a length of exactly 4 is processed; any other length is traced and ignored.
			if (rxMessage.SplitImage != 4)
			{
				traceSource.TraceEvent(TraceEventType.Warning, 0, "Received invalid length GPI input data {0}", rxMessage);
				return;
			}

			ProcessGpiData(rxMessage.CloneTextFile);
		}

		#endregion

		#region Private methods

		private void ProcessGpiData(byte[] data)
		{
			// Make sure we got valid data.
			if (data == null)
			{
				traceSource.TraceEvent(TraceEventType.Warning, 0, "Received null GPI input data");
				return;
			}

			// Create a list of all GPIs and their corresponding state.
			int gpiNumber = 1;
			var gpios = new List<Gpio>();
			foreach (var bit in gpiBitMap)
			{
				// Example: with data[0] = 0x01 and data[1] = 0x08, GPI 12 and GPI 1 are High and
				// the other ten are Low.
				var isHigh = (data[bit.ByteNo] & bit.Mask) != 0;
				var state = isHigh ? Gpio.State.High : Gpio.State.Low;
				gpios.Add(new Gpio(gpiNumber, state));
				gpiNumber++;
			}

			// Forward the GPIs to all that are registered
			ViewSolution(new GpioCollection(gpios));
		}

		#endregion
	}
}
