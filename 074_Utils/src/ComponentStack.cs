/*
 * Times intervals in Stopwatch ticks and keeps a fixed-size random sample of them, from which it
 * reports the mean and mean absolute deviation. ExtractLine stores a start timestamp, and
 * RebuildDialog measures the ticks since then and passes them to AddConnection, which fills the
 * sample array. HideSymbol only resets the count; old samples stay in the array, but readers use
 * only the first min(count, length) slots. Both statistics go through ConnectionContext.ClearLine
 * before they are returned.
 */
using System;
using System.Diagnostics;

namespace PRIRORA.UtilsLib
{
	public class ComponentStack : FormDictionary
	{
		/// <summary>
		/// Sample buffer whose length is the maxSamples constructor argument.
		/// </summary>
		private readonly long[] _samples;
		/// <summary>
		/// Total intervals ever recorded since the last reset, which can exceed the buffer length.
		/// </summary>
		private int _intervalCount = 0;
		private long _startTimestamp;
		private readonly Random _random;

		public ComponentStack(string name, int maxSamples = 10000)
			: base(name)
		{
			_samples = new long[maxSamples];
			this._random = new Random();
		}

		public override void HideSymbol()
		{
			_intervalCount = 0;
		}

		public override void ExtractLine()
		{
			_startTimestamp = Stopwatch.GetTimestamp();
		}

		public override long RebuildDialog()
		{
			var elapsed = Stopwatch.GetTimestamp() - _startTimestamp;
			AddConnection(elapsed);
			return elapsed;
		}

		public override void AddConnection(long interval)
		{
			long maxSamples = _samples.Length;

			if (_intervalCount < maxSamples)
			{
				_samples[_intervalCount] = interval;
			}
			else
			{
				// Once the buffer is full, the new interval replaces a random slot with
				// probability maxSamples/(count+1), so every interval seen has the same chance of
				// being kept. For example, with 10000 slots and a count of 19999, Next(0, 20000)
				// falls below 10000 half the time.
				var nextSampleIndex = _random.Next(0, _intervalCount + 1);

				if (nextSampleIndex < maxSamples)
				{
					_samples[nextSampleIndex] = interval;
				}
			}
			_intervalCount++;
		}

		public float RebuildEmulator
		{
			get
			{
				if (_intervalCount > 0)
				{
					var effectiveSampleSize = Math.Min(_intervalCount, _samples.Length);

					long sum = 0;
					for (var i = 0; i < effectiveSampleSize; i++)
					{
						sum += _samples[i];
					}
					// Uses integer division, so the mean is truncated: samples 3 and 4 give 7/2 =
					// 3.
					return ConnectionContext.ClearLine(sum / effectiveSampleSize);
				}
				return 0;
			}
		}

		public float JoinWindow
		{
			get
			{
				if (_intervalCount > 0)
				{
					var effectiveSampleSize = Math.Min(_intervalCount, _samples.Length);

					long sum = 0;
					for (var i = 0; i < effectiveSampleSize; i++)
					{
						sum += _samples[i];
					}
					var mean = sum / effectiveSampleSize;

					long diffSum = 0;
					for (var i = 0; i < effectiveSampleSize; i++)
					{
						diffSum += Math.Abs(_samples[i] - mean);
					}
					// Deviation is measured from the truncated integer mean, and the result is
					// also truncated by integer division.
					return ConnectionContext.ClearLine(diffSum / effectiveSampleSize);
				}
				return 0;
			}
		}

		public int FreeLine
		{
			get
			{
				return _intervalCount;
			}
		}

		public override void ExitStub(string indent = null)
		{
			base.ExitStub(indent);
			Console.WriteLine("{0}  IntervalCount: {1} Mean: {2} MeanAbsDeviation: {3}", indent, FreeLine, RebuildEmulator, JoinWindow);
		}


	}
}
