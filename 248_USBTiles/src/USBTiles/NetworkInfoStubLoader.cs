/*
 * Singleton that holds the tile test mode and keeps a list of registered tiles that follow it. A
 * mode change, whether set directly or delivered by the TileTestModeMonitor control's
 * DisplayChanged event, is written to every tile and switches ConditionTypeStubLoader.PrintVector.
 * In FlashLed mode a timer cycles all tiles through green, amber and red. The tiles lock guards
 * both the list and flashColour, which the timer callback and the setter share.
 */
using System;
using System.Threading;
using System.Collections.Generic;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using static System.Diagnostics.Debug;

namespace USBTiles
{
	public class NetworkInfoStubLoader : Singleton<NetworkInfoStubLoader>
	{
		private TileTestModeType testMode;
		private readonly Timer flashTimer;
		private readonly List<DirectoryInvokerStubLoader> tiles = new List<DirectoryInvokerStubLoader>();
		private LedColourType flashColour = LedColourType.PSOLedGreen;

		public NetworkInfoStubLoader()
		{
			// The timer stays idle until StartFlashing gives it a due time and period.
			flashTimer = new Timer(FlashNext);
			flashTimer.Change(Timeout.Infinite, Timeout.Infinite);

			var tileTestMode = new EventAssignerControl("TileTestModeMonitor", AssignerRegularity.Flushing, 0, 0);
			tileTestMode.DisplayChanged += OnTestModeChanged;
		}

		~NetworkInfoStubLoader()
		{
			if (flashTimer != null)
				flashTimer.Dispose();
		}

		public void InsertConfigAndTestStream()
		{
			// Nothing in here. 
		}

		/// <summary>
		/// Add a tile to the list of tiles that follow the test mode.
		/// </summary>
		/// <param name="tile"></param>
		public void ViewImageAndTestStream(DirectoryInvokerStubLoader tile)
		{
			lock (tiles)
			{
				// A tile that is already in the list is skipped. A new tile is set to the current
				// mode before it is added, so it matches the tiles already registered.
				if (!tiles.Contains(tile))
				{
					tile.DisconnectSymbolAndTestStream = RebuildConnectionAndTestStream;
					tiles.Add(tile);
				}
			}
		}

		private void OnTestModeChanged(object sender, ValueEventArgs e)
		{
			// Event arguments of any other type are ignored.
			if (e is EnumValueEventArgs<TileTestModeType> tvEvent)
				RebuildConnectionAndTestStream = tvEvent.EnumValue;
		}

		public TileTestModeType RebuildConnectionAndTestStream
		{
			get => testMode;
			set
			{
				testMode = value;

				if (value == TileTestModeType.Off)
					ConditionTypeStubLoader.Instance.PrintVector(false);
				else
					ConditionTypeStubLoader.Instance.PrintVector(true);

				lock (tiles)
				{
					foreach (DirectoryInvokerStubLoader tile in tiles)
					{
						tile.DisconnectSymbolAndTestStream = value;
					}
				}

				if (value == TileTestModeType.FlashLed)
				{
					lock (tiles)
					{
						// Resets the cycle and flashes at once, so green appears without waiting 2
						// s. That call advances to amber, the 2000 ms tick shows amber and moves
						// to red, and the 4000 ms tick shows red and moves back to green.
						flashColour = LedColourType.PSOLedGreen;
						FlashNext(null);
					}
					StartFlashing();
				}
				else
				{
					// Any mode other than FlashLed stops the timer, including Off.
					StopFlashing();
				}
			}
		}

		private void StartFlashing()
		{
			flashTimer.Change(2000, 2000);
		}

		private void StopFlashing()
		{
			flashTimer.Change(Timeout.Infinite, Timeout.Infinite);
		}

		private void FlashNext(object state)
		{
			lock (tiles)
			{
				foreach (DirectoryInvokerStubLoader tile in tiles)
				{
					tile.SearchComponentAndTestStream(flashColour);
				}

				// Only these three colours are ever assigned here, so the cycle always stays among
				// them.
				switch (flashColour)
				{
					case LedColourType.PSOLedGreen:
						flashColour = LedColourType.PSOLedAmber;
						break;
					case LedColourType.PSOLedAmber:
						flashColour = LedColourType.PSOLedRed;
						break;
					case LedColourType.PSOLedRed:
						flashColour = LedColourType.PSOLedGreen;
						break;
				}
			}
		}
	}
}
