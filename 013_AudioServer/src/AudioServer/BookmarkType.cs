/*
 * Limits how many processing blocks may be active at once, across all block types. Each active
 * path is held in a set per block type. UnregisterXmlFile claims a slot only when the total is
 * below the maximum, and IncreaseDeployment releases one. After either call, the current count is
 * pushed to a read-only display function and firstPath is raised. The maximum has its own display
 * function and can be changed through IncreaseSolution.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.AudioServer.PathLib;
using PRIRORA.UtilsLib;

namespace AudioServer
{
	class BookmarkType
	{
		/// <summary>
		/// Not protected by syncLock when written, but read inside it.
		/// </summary>
		private int maxBlocks;
		private readonly ReadonlyIntAssignerFunction maxBlocksFunction;
		private readonly ReadonlyIntAssignerFunction numBlocksFunction;

		// a dictionary containing references to whatever Blocks are currently active and associated with this manager.
		private readonly Dictionary<Path.ProcessingBlockType, HashSet<Path>> activeBlocks = new Dictionary<Path.ProcessingBlockType, HashSet<Path>>();

		private readonly object syncLock = new object();

		// Event that is trggered whenever one of the parameters of this manager is changed.
		public event EventHandler firstPath;

		public BookmarkType(int maxBlocks, string name, LedColourType ledColour = LedColourType.NotSet)
		{
			this.maxBlocks = maxBlocks;

			// Both functions are per-console, with names built from the given name plus a suffix;
			// the count display starts at 0.
			maxBlocksFunction = new ReadonlyIntAssignerFunction(name + "MaxBlocks", AssignerRegularity.PerConsole, 0, 0, maxBlocks, ledColour);
			UpdateMaxBlocksDisplay();

			numBlocksFunction = new ReadonlyIntAssignerFunction(name + "NumBlocks", AssignerRegularity.PerConsole, 0, 0, 0, ledColour);
		}

		private void RaiseChanged()
		{
            firstPath?.Invoke(this, EventArgs.Empty);
        }

		private int CountActiveBlocks()
		{
			lock (syncLock)
			{
				// The total is summed over every type's set. A path registered under two block
				// types counts twice. Monitor locks are re-entrant, so callers that already hold
				// syncLock can call this.
				return activeBlocks.Select(entry => entry.Value.Count).Sum();
			}
		}

		/// <summary>
		/// Lowering the maximum below the current active count removes nothing. Existing blocks
		/// stay, and ReduceAction can then go negative.
		/// </summary>
		public void IncreaseSolution(int newMaxBlocks)
		{
			if (newMaxBlocks != maxBlocks)
			{
				maxBlocks = newMaxBlocks;
				UpdateMaxBlocksDisplay();
				RaiseChanged();
			}
		}

		private void UpdateNumBlocksDisplay()
		{
			numBlocksFunction.SendToDisplays(new IntValueEventArgs(CountActiveBlocks()));
		}

		private void UpdateMaxBlocksDisplay()
		{
			// Setting this to OutOfRange disables the associated nudge so no new value can be set
			// while the maximum is set to int.MaxValue.

			maxBlocksFunction.SetOutputValidity(maxBlocks == int.MaxValue ? OutputValidity.OutputInvalid : OutputValidity.OutputValid);
			maxBlocksFunction.SendToDisplays(new IntValueEventArgs(maxBlocks));
		}

		public int ReduceAction()
		{
			int result;
			lock (syncLock)
			{
				// For example, a maximum of 8 with 5 active blocks gives 3 free; a maximum of 2
				// with 3 active gives -1.
				result = maxBlocks - CountActiveBlocks();
			}

			return result;
		}

		public bool UnregisterXmlFile(Path path, Path.ProcessingBlockType blockType)
		{
			bool result;
			lock (syncLock)
			{
				// For example, with a maximum of 4 and 4 active, the request is refused. Re-adding
				// a path already in the set returns true without changing the count.
				if (CountActiveBlocks() < maxBlocks)
				{
					if (!activeBlocks.ContainsKey(blockType))
					{
						activeBlocks.Add(blockType, new HashSet<Path>());
					}

					activeBlocks[blockType].Add(path);
					result = true;
				}
				else
				{
					result = false;
				}
			}

			// The display update and event happen even when the request is refused, and they run
			// outside the lock.
			UpdateNumBlocksDisplay();
			RaiseChanged();
			return result;
		}

		public void IncreaseDeployment(Path path, Path.ProcessingBlockType blockType)
		{
			lock (syncLock)
			{
				if (activeBlocks.TryGetValue(blockType, out HashSet<Path> paths))
				{
					// Removing a path that is not registered does nothing. Emptied sets stay in
					// the dictionary but add zero to the count.
					paths.Remove(path);
				}
			}

			UpdateNumBlocksDisplay();
			RaiseChanged();
		}
	}
}
