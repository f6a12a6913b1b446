/*
 * Event arguments carrying a whole-number percentage, which ProcessSerializer fills with its
 * floored overall progress.
 */
using System;

namespace PRIRORA.UtilsLib
{
	public class PathDictionary : EventArgs
	{
		private int _percentProgress;

		public PathDictionary(int percentProgress = 0)
		{
			this.PercentProgress = percentProgress;
		}

		public int PercentProgress
		{
			get
			{
				return _percentProgress;
			}
			set
			{
				_percentProgress = value;
			}
		}
	}
}
