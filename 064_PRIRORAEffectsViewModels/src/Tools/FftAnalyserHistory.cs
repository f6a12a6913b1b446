using System;
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.Effects.ViewModels.Tools
{
	/// <summary>
	/// This object tracks a history of FFT Values in a FIFO queue limited by a maximum time period. The Clear() method
	/// will reset to an empty set, with no assumptions made about YearZero.
	/// </summary>
	public class FftAnalyserHistory
	{
		/// <summary>
		/// A small collection class that contains a set of FFT values and a time stamp, as well as the current year
		/// zero.
		/// </summary>
		public class TimedValues
		{
			private readonly FftAnalyserValues values;
			private readonly DateTime timestamp;
			private readonly TimeSpan interval;
			private readonly DateTime yearZero;

			/// <summary>
			/// Initializes a new instance of the <see cref="TimedValues"/> class.
			/// </summary>
			public TimedValues(FftAnalyserValues values, DateTime timestamp, TimeSpan interval, DateTime yearZero)
			{
				this.values = values;
				this.timestamp = timestamp;
				this.interval = interval;
				this.yearZero = yearZero;
			}

			/// <summary>
			/// The values.
			/// </summary>
			public FftAnalyserValues Values => this.values;

			/// <summary>
			/// The time.
			/// </summary>
			public DateTime Timestamp => this.timestamp;

			/// <summary>
			/// The interval between the previous set and this one.
			/// </summary>
			public TimeSpan Interval => this.interval;

			/// <summary>
			/// The Year Zero these values are critical with.
			/// </summary>
			public DateTime YearZero => this.yearZero;
		}

		/// <summary>
		/// The maximum time period to store.
		/// </summary>
		private readonly long maxLengthTicks;

		/// <summary>
		/// Oldest entries sit at the front, so trimming removes the earliest values first.
		/// </summary>
		private readonly Queue<TimedValues> history = new Queue<TimedValues>();

		/// <summary>
		/// Sum of the intervals of the queued entries; it is compared against maxLengthTicks to
		/// limit the history.
		/// </summary>
		private long currentLengthTicks;

		private TimedValues mostRecentValues;

		/// <summary>
		/// This event will be fired whenever new data has been written to the object.
		/// </summary>
		public event Action<FftAnalyserValues> NewValuesWritten;


		/// <summary>
		/// This event will be fired whenever WriteToHistory is given a new year zero. It also fires on the first entry.
		/// </summary>
		public event Action<DateTime> NewSeriesStarted;

		/// <summary>
		/// This event is fired whenever the Clear() method is called.
		/// </summary>
		public event Action Cleared;

		/// <summary>
		/// Initializes a new instance of the <see cref="FftAnalyserHistory"/> class.
		/// </summary>
		public FftAnalyserHistory(TimeSpan maxLength)
		{
			// A zero or negative length keeps at most the newest entry, and only if its interval
			// is not positive.
			this.maxLengthTicks = maxLength.Ticks;
		}

		/// <summary>
		/// Gets the values.
		/// </summary>
		public TimedValues[] Values => this.history.ToArray();

		/// <summary>
		/// Gets the most recent values.
		/// </summary>
		public TimedValues MostRecentValues
		{
			get { return this.mostRecentValues; }
			private set { this.mostRecentValues = value; }
		}


		/// <summary>
		/// Clears the history collection.
		/// </summary>
		public void Clear()
		{
			this.currentLengthTicks = 0;
			this.MostRecentValues = null;
			this.history.Clear();

			this.Cleared?.Invoke();
		}

		/// <summary>
		/// Writes new values to the history.
		/// </summary>
		/// <param name="values">The values.</param>
		/// <param name="timestamp">The time when they are measured.</param>
		/// <param name="yearZero">The Year Zero they are associated with.</param>
		public void WriteToHistory(FftAnalyserValues values, DateTime timestamp, DateTime yearZero)
		{
			// Values measured before their year zero are dropped and no event fires.
			if (timestamp < yearZero)
			{
				return;
			}

			TimeSpan interval;

			// if the last data was older than the year zero that they used to be critical with, don't calculate a time.
			if (this.MostRecentValues == null || this.MostRecentValues.Timestamp <= yearZero)
			{
				// The first interval runs from year zero, so a reading 2 s after year zero counts
				// as 2 s of history.
				interval = timestamp - yearZero;
				this.NewSeriesStarted?.Invoke(yearZero);
			}
			// if the last data has the same year zero, treat the data as a new item.
			else if (this.MostRecentValues.YearZero == yearZero)
			{
				// Same series: the interval is the gap since the previous reading.
				interval = timestamp - this.MostRecentValues.Timestamp;
			}
			// otherwise clear the queue and start again.
			else
			{
				// A different year zero after newer data discards the whole history and raises
				// Cleared before the new series starts.
				this.Clear();
				interval = timestamp - yearZero;
				this.NewSeriesStarted?.Invoke(yearZero);
			}

			// The values are wrapped in a new FftAnalyserValues before they are stored.
			var newItem = new TimedValues(new FftAnalyserValues(values), timestamp, interval, yearZero);

			// add this item
			this.history.Enqueue(newItem);
			this.MostRecentValues = newItem;
			// The new interval is added before trimming, so the entry just written can itself be
			// dequeued.
			this.currentLengthTicks += interval.Ticks;

			// while the current history length is more than the maximum length, remove items
			while (this.currentLengthTicks > this.maxLengthTicks)
			{
				// Each dequeue subtracts that entry's interval; once the queue is empty the total
				// is reset to 0 so the loop ends.
				this.currentLengthTicks = this.history.Count == 0 ? 0 : this.currentLengthTicks - this.history.Dequeue().Interval.Ticks;
			}

			// Raised after trimming, with the stored values of the new entry.
			this.NewValuesWritten?.Invoke(newItem.Values);
		}
	}
}
