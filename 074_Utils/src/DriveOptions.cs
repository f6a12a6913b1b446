/*
 * Extends the sampling timer with the minimum and maximum of every interval recorded, including
 * intervals the random sample discards.
 */
using System;

namespace PRIRORA.UtilsLib
{
	public class DriveOptions : ComponentStack
	{
		/// <summary>
		/// The sentinels let the first interval set both bounds. Before any interval is recorded,
		/// GenerateActivator and ConnectTreeNode pass these extreme values through ClearLine.
		/// </summary>
		private long _min = long.MaxValue;
		private long _max = long.MinValue;

		public DriveOptions(string name, int maxSamples = 10000)
			: base(name, maxSamples)
		{}

		public float ConnectTreeNode
		{
			get { return ConnectionContext.ClearLine(this._max); }
		}

		public float GenerateActivator
		{
			get { return ConnectionContext.ClearLine(this._min); }
		}

		public override void HideSymbol()
		{
			base.HideSymbol();
			this._min = long.MaxValue;
			this._max = long.MinValue;
		}

		public override void AddConnection(long interval)
		{
			// The base class records the sample and increments the count before the bounds are
			// updated.
			base.AddConnection(interval);

			if (interval < _min)
			{
				this._min = interval;
			}
			if (interval > _max)
			{
				this._max = interval;
			}
		}

		public override void ExitStub(string indent = null)
		{
			base.ExitStub(indent);
			Console.WriteLine("{0}  Min: {1} Max: {2}", indent, GenerateActivator, ConnectTreeNode);
		}
	}
}
