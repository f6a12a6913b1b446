using System;
using System.Collections.Generic;
using System.Threading;
using PRIRORA.DeviceManagement;
using PRIRORA.DeviceManagement.IO;
using PRIRORA.NetworkTypes;
using PRIRORA.TempestSerialProtocol;
using PRIRORA.UtilsLib;

namespace PRIRORA.USBTiles {
	public abstract class TileBitmapDisplay : TileOutput, IDisposable {
		private readonly byte m_bitmapWidth;
		private readonly int m_bitmapPages;
		private byte[] m_oldDisplay;
		private readonly object m_displayLock = new object();
		private bool m_displayReset;
		private TileBitmap m_bitmap;
		private TileBitmap m_overrideBitmap;
		private static readonly Queue<TileBitmapDisplay> sr_updateQueue;
		private static readonly Dictionary<TileBitmapDisplay, TileBitmap.ColourBitmapData> sr_lastValues;
		private static readonly object sr_lockObject;
		private static readonly AutoResetEvent sr_autoReset;
		private static int sr_updateThreadDelay;
		static TileBitmapDisplay() {
			sr_updateQueue = new Queue<TileBitmapDisplay>();
			sr_lastValues = new Dictionary<TileBitmapDisplay, TileBitmap.ColourBitmapData>();
			sr_lockObject = new object();
			sr_autoReset = new AutoResetEvent(false);

			sr_updateThreadDelay = 0;

			// A single background worker serves every display, so one slow display delays sends to
			// the others.
			var updateThread = new Thread(ThreadFunction) { Name = "TileBitmapDisplay Send bitmap over USB thread", IsBackground = true, Priority = ThreadPriority.BelowNormal };
			updateThread.Start();
			ThreadManager.Add(updateThread);
		}


		protected TileBitmapDisplay(PriroraDevice tile, int num, int bitmapWidth, int bitmapHeight) : base(tile, num) {
			Bitmap = new TileBitmap(bitmapWidth, bitmapHeight);
			m_overrideBitmap = null;

			// Width must fit in one byte because it is the length of each page's slice of the
			// buffer, e.g. 128 wide by 64 high gives 8 pages of 128 bytes.
			PriroraAssert.Assert(bitmapWidth < byte.MaxValue, "Page length is too long to send.");
			m_bitmapWidth = (byte) bitmapWidth;
			// Each page is eight pixel rows; a height that is not a multiple of 8 loses its last
			// rows, e.g. height 20 gives 2 pages.
			m_bitmapPages = bitmapHeight/8;
		}


		public TileBitmap Bitmap {
			get { return m_bitmap; }
			private set { m_bitmap = value; }
		}

		private TileBitmap OverrideBitmap {
			get { return m_overrideBitmap; }
			set { m_overrideBitmap = value; }
		}

		public int BitmapWidth {
			get { return Bitmap.Width; }
		}

		public int BitmapHeight {
			get { return Bitmap.Height; }
		}

		public override void Resend() {
			// Clearing the previous buffer makes the next update send every page rather than only
			// the changed ones.
			lock (m_displayLock) {
				m_oldDisplay = null;
				m_displayReset = true;
			}
			IncreaseNode();
		}

		public void Send() {
			// While a temporary picture is shown, changes to the normal bitmap are not sent; they
			// appear only on a later Send() once the override is cleared.
			if (m_overrideBitmap == null) {
				IncreaseNode();
			}
		}

		public void Send(TileBitmap newBitmap) {
			m_overrideBitmap = newBitmap;
			IncreaseNode();
		}

		private void IncreaseNode() {
			// Copying before taking the lock means the worker renders a snapshot, so later drawing
			// on the bitmap cannot change data already queued.
			TileBitmap.ColourBitmapData bitmapCopy = (m_overrideBitmap ?? m_bitmap).CopyToSystemMemory();

			// Only the newest snapshot per display is kept: a display already queued keeps its
			// queue slot and has its pending data replaced, so rapid updates collapse into one
			// send.
			lock (sr_lockObject) {
				// If this tile is not already awaiting a bitmap update...
				if (!sr_lastValues.ContainsKey(this)) {
					// And add to queue.
					sr_updateQueue.Enqueue(this);
				}

				// Save off the data to send over USB.
				// Note literal assignment works for both add and update case.
				sr_lastValues[this] = bitmapCopy;
			}

			// Signal the worker thread that it has some updates it needs to do.
			sr_autoReset.Set();
		}

		public void InverseDisplay(bool inverse) {
			TxMessage msg = TxMessage.Allocate((byte) TempestSerialProtocol.MessageCodes.USB_INVERSE_DISPLAY);
			msg.AddByte((byte) m_num);
			msg.AddByte((byte) (inverse ? 1 : 0));
			msg.End();
			m_tile.QueueForSend(GetMessageKey((byte) TempestSerialProtocol.MessageCodes.USB_INVERSE_DISPLAY), msg, false);
		}

		private void UpdateClient(TileBitmap.ColourBitmapData bitmap) {
			byte[] newDisplay = TileBitmap.RenderColourBitmapDataToLcdBuffer(bitmap);
			PriroraAssert.Assert(newDisplay.Length == (m_bitmapWidth * m_bitmapPages), "TileBitmapDisplay SendBuffer new buffer is incorrect size");

			byte[] previousDisplay;
			lock (m_displayLock) {
				previousDisplay = m_oldDisplay;
				m_displayReset = false;
			}

			// If there is no previous display, then send the whole thing.
			if (previousDisplay == null) {
				for (int i = 0; i < m_bitmapPages; i++) {
					UpdateBuilder(newDisplay, i, m_bitmapWidth);
				}
			}
			else {
				// Otherwise, compare every page and send only the pages that need to change:
				for (int i = 0; i < m_bitmapPages; i++) {
					// If pages are the same, skip sending the packet:
					if (CompareLcdPage(previousDisplay, newDisplay, i, m_bitmapWidth)) {
						continue;
					}

					UpdateBuilder(newDisplay, i, m_bitmapWidth);
				}
			}

			// Stored only after the pages are queued, so the next comparison is made against what
			// was last handed over for sending, unless a resend was requested meanwhile.
			lock (m_displayLock) {
				if (!m_displayReset) {
					m_oldDisplay = newDisplay;
				}
			}
		}

		private static bool CompareLcdPage(byte[] page1, byte[] page2, int pageNum, byte lineLength) {
			// Page n occupies bytes n*lineLength up to but not including (n+1)*lineLength of the
			// buffer.
			int bufferStartIndex = pageNum * lineLength;
			int bufferEndIndex = bufferStartIndex + lineLength;

			for (int j = bufferStartIndex; j < bufferEndIndex; j++) {
				if (page1[j] != page2[j]) {
					return false;
				}
			}
			
			return true;
		}

		private void UpdateBuilder(byte[] newDisplay, int pageNum, byte lineLength) {
			lock (m_lockObject) {
				TxMessage msg = TxMessage.Allocate((byte) TempestSerialProtocol.MessageCodes.USB_SET_BITMAP_DISPLAY);
				msg.AddByte((byte) m_num);
				msg.AddByte((byte) pageNum);
				msg.AddBuffer(newDisplay, pageNum*lineLength, lineLength);
				msg.End();
				// The key includes the page number so queued updates for different pages of one
				// display do not share a key.
				string queueKey = string.Format("{0}_{1}", GetMessageKey((byte) TempestSerialProtocol.MessageCodes.USB_SET_BITMAP_DISPLAY), pageNum);
				m_tile.QueueForSend(queueKey, msg, true);
			}
		}

		/// <summary>
		/// Negative values are ignored, leaving the current delay; zero turns throttling off.
		/// </summary>
		public static void SetUpdateThreadDelay(int newDelay) {
			if(newDelay < 0)
				return;
			sr_updateThreadDelay = newDelay;
		}

		private static void ThreadFunction() {
			ThreadManager.Add(); // Register with thread manager first, as this is main thread loop.
			while(!LifetimeManagement.ApplicationHasBegunShuttingDown) {
				// Wait for a new thing to ask for an update.
				sr_autoReset.WaitOne();
				// One signal can stand for many queued displays, since the event stays set only
				// once, so the queue is drained fully before waiting again.
				while (true) {	// Inner loop that drains the queue before waiting again.
					TileBitmapDisplay tileOutputNeedingUpdate;
					TileBitmap.ColourBitmapData bitmap = null;

					// Lock the queue and get an item, ok if none left.
					lock (sr_lockObject) {
						if (sr_updateQueue.Count > 0) {
							tileOutputNeedingUpdate = sr_updateQueue.Dequeue();
							// Entries in the dictionary and the queue are added and removed
							// together under the lock, so a dequeued display always has data.
							bitmap = sr_lastValues[tileOutputNeedingUpdate];
							sr_lastValues.Remove(tileOutputNeedingUpdate);
						}
						else {
							tileOutputNeedingUpdate = null;
						}
					}

					// Update the connected client.
					if (tileOutputNeedingUpdate != null)
						tileOutputNeedingUpdate.UpdateClient(bitmap);

					// The delay is applied after every item and once more on the final empty pass,
					// which is how the send rate is throttled.
					if (sr_updateThreadDelay > 0)
						Thread.Sleep(sr_updateThreadDelay);

					if (tileOutputNeedingUpdate == null)
						break; // Queue was empty, revert to waiting state.
				}
			}
		}

		protected virtual void Dispose(bool canDisposeManagedResources) {
			if (canDisposeManagedResources) {
				Bitmap.Dispose();
				if (OverrideBitmap != null)
					OverrideBitmap.Dispose();
			}
		}

		public void Dispose() {
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}

	public class TileBitmapDisplayValueEventArgs : ValueEventArgs {
		private readonly TileBitmap m_bitmap;

		public TileBitmapDisplayValueEventArgs(TileBitmap bitmap) {
			m_bitmap = bitmap;
		}

		public TileBitmap Bitmap {
			get { return m_bitmap; }
		}
	}
}
