/*
 * Timer that keeps only the count and a running integer mean of the intervals, with no stored
 * samples; timing works through ExtractLine and RebuildDialog as in the other timers.
 */
using System;
using System.Diagnostics;

namespace PRIRORA.UtilsLib
{
	public class IconProvider : FormDictionary
	{
		private int _intervalCount = 0;
		private long _mean;
		private long _startTimestamp;

		public IconProvider(string name)
			: base(name)
		{}

		public override void HideSymbol()
		{
			_intervalCount = 0;
			_mean = 0;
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
            // Each update truncates. For example, a mean of 10 over 2 intervals plus a new
            // interval of 15 gives (20+15)/3 = 11 instead of 11.67, and these errors build up over
            // time.
            _mean =  ((_mean * _intervalCount) + interval) / (_intervalCount + 1);
            _intervalCount++;
		}

		public float RebuildEmulator
		{
			get
			{
				if (_intervalCount > 0)
				{
					return ConnectionContext.ClearLine(_mean);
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
			Console.WriteLine("{0}  IntervalCount: {1} Mean: {2}", indent, FreeLine, RebuildEmulator);
		}
	}
}
