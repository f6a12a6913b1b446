using System;
using PRIRORA.NetworkTypes;

namespace PRIRORA.RalneRen.Platform.TempoTapTimer
{
	public class TempoTapTimer
	{
		private const double SmoothingFactor = 0.2;
		private const double ToleranceRatio = 1.3;

		private bool isTapChainActive;
		private double tapIntervalMs;
		private long lastTapTicks;

		private double minimumValue = 1;
		private double maximumValue = 100;

		public TempoTapTimer()
		{
			isTapChainActive = false;
			tapIntervalMs = 0;
			lastTapTicks = 0;
		}

		private double TapTimeoutMs { get { return maximumValue + 250; } }

		public RealValueEventArgs TapInput()
		{
			RealValueEventArgs result = null;

			long nowTicks = DateTime.Now.Ticks;
			TimeSpan timeSpan = new TimeSpan(nowTicks - lastTapTicks);
			double elapsedMs = timeSpan.TotalMilliseconds;

			if (elapsedMs > TapTimeoutMs || elapsedMs < 0)
			{
				// Reset the chain of tap events because the time is out of range.
				isTapChainActive = false;
			}
			else
			{
				if (isTapChainActive)
				{
					// We have significant taps.
					// See if the latest is close to the previous tap value.
					// If its OK update the current tap value.
					// But also reset the tap chain if the tap value is out of range.
					if (elapsedMs < tapIntervalMs * ToleranceRatio && elapsedMs > tapIntervalMs / ToleranceRatio)
					{
						tapIntervalMs = SmoothingFactor * elapsedMs + (1 - SmoothingFactor) * tapIntervalMs;
					}
					else
					{
						isTapChainActive = false;
					}
				}
				else
				{
					// We have no significant taps.
					// Reset the tap chain and store the latest tap value.
					isTapChainActive = true;
					tapIntervalMs = elapsedMs;
				}

				if (isTapChainActive)
				{
					double num = System.Math.Max(System.Math.Min(tapIntervalMs, maximumValue), minimumValue);
					result = new RealValueEventArgs(num);
				}
			}

			lastTapTicks = nowTicks;

			return result;
		}

		public void HandlePrepareData(RealPrepareEventArgs prepareEventArgs)
		{
			minimumValue = prepareEventArgs.ScaledMin;
			maximumValue = prepareEventArgs.ScaledMax;
		}
	}
}
