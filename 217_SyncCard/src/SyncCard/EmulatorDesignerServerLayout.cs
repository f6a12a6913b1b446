using System;

namespace SyncCard
{
	public class EmulatorDesignerServerLayout : EventArgs
	{
		private readonly ComponentServerLayout timer;
		private readonly byte[] maskData;

		public EmulatorDesignerServerLayout(byte[] data)
		{
			// Byte 0 is a count that includes byte 1, so data[0] = 9 gives 8 mask bytes; a count
			// of 0 makes a negative size and the allocation throws.
			var numBytes = data[0] - 1;

			// Store the timer number which this mask works
			// for
			timer = new ComponentServerLayout(data[1]);

			// Copy the masked bytes to new data buffer
			maskData = new byte[numBytes];
			// The copy starts at data[2], so maskData[0] is the first byte after the timer
			// byte.
			for (var i = 0; i < numBytes; ++i)
				maskData[i] = data[i + 2];
		}

		/// <summary>
		/// Returns Timer (Generator) object to which event is addressed
		/// </summary>
		public ComponentServerLayout SearchPartition
		{
			get { return timer; }
		}

		/// <summary>
		/// Returns pulse masked data buffer
		/// 1 byte number and masked data bits (8 per byte)
		/// </summary>
		public byte[] DeployIcon
		{
			get { return maskData; }
		}

		/// <summary>
		/// Determines if timer (generator) is to be running
		/// </summary>
		/// <returns>
		/// 0 (GeneratorOff) - Timer is to be off 
		/// 1 (GeneratorOn) - Timer is enabled
		/// 2 (GeneratorInvalid) - Timer number was not in the range of
		///			1 to 64
		/// </returns>
		public PageCollectionServerLayout PrintStub(int timerNumber)
		{
			PageCollectionServerLayout status;

			// 1-64 are valid - Generator index is 0 based 
			if (timerNumber < 1 || timerNumber > 64)
			{
				status = PageCollectionServerLayout.activeManager;
			}
			else
			{
				// Example: timer 10 becomes index 9, giving bit 1 of maskData[1].
				timerNumber--; // 0 based index

				// Check the bit defined by timer number pulse attribute
				status = ((maskData[timerNumber / 8] >> timerNumber % 8 & 1) == 0)
							 ? PageCollectionServerLayout.nextPropStore
							 : PageCollectionServerLayout.syncObjectCache;
			}

			return status;
		}

		public enum PageCollectionServerLayout
		{
			nextPropStore = 0,
			syncObjectCache = 1,
			activeManager = 2,
		}
	}
}
