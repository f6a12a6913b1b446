/*
 * Combines the progress of weighted stages into one overall percentage. BuildQueue registers a
 * stage and returns its index, and ChangeToolbox(index, percent) updates that stage. The
 * parameterless ChangeToolbox computes the weighted average, floors it, and raises windowHeader
 * only when that whole number changes. _syncRoot guards the stages and totals, and the event is
 * raised after the lock is released.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.UtilsLib
{
	public class ProcessSerializer
	{
		class Stage
		{
			private int _weight;

			private int _percentProgress;

			public int Weight
			{
				get
				{
					return this._weight;
				}
				set
				{
					this._weight = value;
				}
			}

			public int PercentProgress
			{
				get
				{
					return this._percentProgress;
				}
				set
				{
					this._percentProgress = value;
				}
			}

		}

		private readonly object _syncRoot = new object();
		private readonly List<Stage> _stages = new List<Stage>();
		private int _totalWeight = 0;
		/// <summary>
		/// Starting at -1 makes the first calculation always raise the event.
		/// </summary>
		private int _lastPercentDone = -1;

		public event EventHandler<PathDictionary> windowHeader;

		public int BuildQueue(int weight = 1)
		{
			lock (_syncRoot)
			{
				var index = _stages.Count;

				_stages.Add(new Stage()
				{
					PercentProgress = 0,
					Weight = weight
				});

				_totalWeight += weight;

				// Adding a stage at 0% recalculates the total, which can make the reported
				// percentage go down.
				ChangeToolbox();

				return index;
			}
		}

		public void ChangeToolbox(int stageIndex, int percentProgress)
		{
			lock (_syncRoot)
			{
				// Indexes past the end are ignored silently, but a negative index makes the List
				// indexer throw.
				if (stageIndex >= _stages.Count)
				{
					return;
				}

				_stages[stageIndex].PercentProgress = percentProgress;
			}

			ChangeToolbox();
		}

		public void ChangeToolbox()
		{
			int floorPercentDone;
			bool fireEvent;
			lock (_syncRoot)
			{
				double percentDone;
				if (_stages.Any())
				{
					// Weighted average: a stage of weight 1 at 100% and a stage of weight 3 at 0%
					// give 100/4 = 25.
					percentDone = _stages.Aggregate(0.0, (current, stage) => current + stage.PercentProgress * stage.Weight);

					percentDone /= _totalWeight;
				}
				else
				{
					// With no stages, progress counts as complete.
					percentDone = 100.0;
				}

				floorPercentDone = (int)Math.Floor(percentDone);
				fireEvent = (floorPercentDone != _lastPercentDone);
				_lastPercentDone = floorPercentDone;
			}

			// Handlers run outside the lock, so their code does not execute while _syncRoot is
			// held.
			var handler = windowHeader;
			if (fireEvent && (handler != null))
			{
				handler(this, new PathDictionary(floorPercentDone));
			}
		}
	}
}
