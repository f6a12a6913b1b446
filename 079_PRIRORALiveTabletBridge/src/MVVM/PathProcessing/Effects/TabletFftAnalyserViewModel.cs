/*
 * Prepares FFT analyser data for tablet plots, with every coordinate scaled to the 0 to 1 range so
 * a view only multiplies by its size. When 320 slot frequencies arrive, each slot gets a
 * log-scaled x position between 20 Hz and 20 kHz, and the visible slot range is set.
 * UpdatePlotValues is polled to turn raw meter readings into y values, then finds the peak point
 * and the reading at the user-selected slot. It works either on two sources separately or on the
 * dB difference between them. The x positions live in a static list that all instances share and
 * that each constructor resets.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.Effects.ViewModels.Tools;
using PRIRORA.MeterSlotsLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;


namespace PRIRORA.LiveTabletBridge.MVVM.PathProcessing.Effects
{
	public class TabletFftAnalyserViewModel : FftAnalyserViewModel
	{
		private const double XAxisMinFreq = 20.0;
		private const double XAxisMaxFreq = 20000.0;
		private const int NumSlots = 320;
		/// <summary>
		/// Static, so all instances and both spectrogram view models read the same positions
		/// through GetXPlotValue.
		/// </summary>
		private static List<double> s_xVals;

		private int m_firstVisibleSlot;
		public int FirstVisibleSlot
		{
			get { return m_firstVisibleSlot; }
			private set
			{
				m_firstVisibleSlot = value;
				OnPropertyChanged(nameof(FirstVisibleSlot));
			}
		}

		private int m_lastVisibleSlot;
		public int LastVisibleSlot
		{
			get { return m_lastVisibleSlot; }
			private set
			{
				m_lastVisibleSlot = value;
				OnPropertyChanged(nameof(LastVisibleSlot));
			}
		}

		// Spectrogram VMs
		public TabletSpectrogramVm LeftSpectrogramVm { get; private set; }
		public TabletSpectrogramVm RightSpectrogramVm { get; private set; }

		private double m_yAxisMinDb;
		private double m_yAxisRangeDb;
		private const int MaxPlots = 2;

		// Plot Data
		private double[] m_xValues;
		private double[] m_leftYValues;
		private double[] m_rightYValues;
		private double[] m_maxPoint;
		private double[] m_userPoint;

		public double[] XValues
		{
			get { return m_xValues; }
			private set
			{
				m_xValues = value;
				OnPropertyChanged(nameof(XValues));
			}
		}

		public double[] LeftYValues
		{
			get { return m_leftYValues; }
			private set
			{
				m_leftYValues = value;
				OnPropertyChanged(nameof(LeftYValues));
			}
		}

		public double[] RightYValues
		{
			get { return m_rightYValues; }
			private set
			{
				m_rightYValues = value;
				OnPropertyChanged(nameof(RightYValues));
			}
		}

		public double[] MaxPoint
		{
			get { return m_maxPoint; }
			private set
			{
				m_maxPoint = value;
				OnPropertyChanged(nameof(MaxPoint));
			}
		}

		/// <summary>
		/// The getter reads UserTime.Value, which the setter only asks the server to change;
		/// UpdateUserTime raises the notification again so bindings reread the value.
		/// </summary>
		public double UserTimePosition
		{
			get { return UserTime.Value.Value; }
			set
			{
				UserTime.RequestSetInServer(value);
				OnPropertyChanged(nameof(UserTimePosition));
			}
		}

		public double[] UserPoint
		{
			get { return m_userPoint; }
			private set
			{
				m_userPoint = value;
				OnPropertyChanged(nameof(UserPoint));
			}
		}

		public TabletFftAnalyserViewModel()
			: base(true, true)
		{
			// Fills the shared list with 320 zeros, so GetXPlotValue returns 0 for every slot
			// until the first full frequency update.
			s_xVals = Enumerable.ToList(Enumerable.Repeat(0.0, NumSlots));
			RightSpectrogramVm = new TabletSpectrogramVm(this)
			{
				PlotsRightSource = true,
			};
			LeftSpectrogramVm = new TabletSpectrogramVm(this)
			{
				PlotsRightSource = false,
			};
			PlotSourceDifference = false;
			LeftYValues = new double[NumSlots];
			RightYValues = new double[NumSlots];
			MaxPoint = new double[MaxPlots];
			UserPoint = new double[MaxPlots];
		}


		protected override void OnSlotFreqsControlDisplayChanged(object sender, ValueEventArgs args)
		{
			base.OnSlotFreqsControlDisplayChanged(sender, args);
			// Only a set of exactly NumSlots frequencies updates the axis; any other count leaves
			// the old positions in place.
			if (SlotFreqs != null && SlotFreqs.Count == NumSlots)
			{
				double minLog = System.Math.Log10(XAxisMinFreq);
				double maxLog = System.Math.Log10(XAxisMaxFreq);

				s_xVals.Clear();
				for (int i = 0; i < NumSlots; i++)
				{
					// A 0 Hz slot is given a log of 0, which maps to about -0.43 and so falls left
					// of the visible range.
					double currLog = SlotFreqs[i].Equals(0.0) ? 0.0 : System.Math.Log10(SlotFreqs[i]);
					// x = (log10 f - log10 20) / 3: 20 Hz gives 0, 200 Hz gives 1/3, 2 kHz gives
					// 2/3 and 20 kHz gives 1.
					s_xVals.Add((currLog - minLog) / (maxLog - minLog));
				}
				// Set through the properties, so a property change is raised for the visible
				// range.
				FirstVisibleSlot = s_xVals.FindIndex(delegate (double x) { return x >= 0.0; });
				// FindIndex and FindLastIndex return -1 when no slot qualifies.
				LastVisibleSlot = s_xVals.FindLastIndex(delegate (double x) { return x <= 1.0; });
				XValues = s_xVals.ToArray();

				// Called after s_xVals holds the new positions.
				RightSpectrogramVm.UpdateColumnWidths();
				LeftSpectrogramVm.UpdateColumnWidths();
			}
		}


		public void UpdatePlotValues()
		{
			// XValues stays null until the first full frequency update, so polling before then
			// does nothing.
			if (Graph.SourceInfoList == null || XValues == null)
			{
				return;
			}

			double[] bufferArray, peakValue;

			// Check difference mode.
			double minSeparationDb = double.NegativeInfinity; // find max when this is zero

			// y = 1 - (dB - min) / range. Normal mode covers -60 to 0 dB, so -30 dB gives 0.5.
			// Difference mode covers -60 to +60 dB, so 0 dB gives 0.5.
			if (Difference.BoolLedState)
			{
				m_yAxisMinDb = -60.0;
				m_yAxisRangeDb = 120.0;
				minSeparationDb = 0.0;
			}
			else
			{
				m_yAxisMinDb = -60.0;
				m_yAxisRangeDb = 60.0;
			}


			// Update Peak Point.
			int currentMaxPointIndex = FirstVisibleSlot;
			int currentMaxPointPlotIndex = 0;

			if (Difference.BoolLedState)
			{
				double userPointDifference = 0;
				MeterEntry firstInfo = Graph.SourceInfoList[0].FirstMeter;
				// Difference mode reads sources 0 and 1, so SourceInfoList needs at least two
				// entries; each source owns 320 consecutive meters starting at MeterNum.
				MeterEntry secondInfo = Graph.SourceInfoList[1].FirstMeter;

				double[] leftYVals = new double[NumSlots];
				RightYValues = new double[NumSlots];

				for (int i = 0; i < NumSlots; i++)
				{
					double slot1db = MeterSlots.GetRawDspMeterValueByIndex(firstInfo.MeterNum + i, (int)firstInfo.MeterType);
					double slot2db = MeterSlots.GetRawDspMeterValueByIndex(secondInfo.MeterNum + i, (int)secondInfo.MeterType);

					// Calculate value in dB.
					double currentValue;
					if (slot1db.Equals(0.0))
					{
						currentValue = slot2db.Equals(0.0) ? 0.0 : double.PositiveInfinity;
					}
					else
					{
						// 20 times the log ratio, in dB of the second source against the first.
						// Two zeros give 0; a zero first reading gives +infinity; a zero second
						// reading gives -infinity.
						currentValue = slot2db.Equals(0.0) ? double.NegativeInfinity : XAxisMinFreq * (System.Math.Log10(slot2db) - System.Math.Log10(slot1db));
					}

					// Update peak point.
					if (System.Math.Abs(currentValue) > System.Math.Abs(minSeparationDb))
					{
						// x > 0 leaves out a slot at exactly 20 Hz, although FirstVisibleSlot
						// includes it.
						if (s_xVals[i] > 0.0 && s_xVals[i] <= 1.0)
						{
							minSeparationDb = currentValue;
							currentMaxPointIndex = i;
						}
					}

					if (i == UserSlotIndex.RealAsIntValue && System.Math.Abs(currentValue) > System.Math.Abs(userPointDifference))
					{
						userPointDifference = currentValue;
					}

					// Update value.
					leftYVals[i] = 1.0 - ((currentValue - m_yAxisMinDb) / m_yAxisRangeDb);
				}

				LeftYValues = leftYVals;

				// A single group of four values: x, normalised y, frequency and dB at the user
				// slot.
				bufferArray = new double[MaxPlots * 2];
				bufferArray[0] = XValues[UserSlotIndex.RealAsIntValue];
				bufferArray[1] = 1.0 - ((userPointDifference - m_yAxisMinDb) / m_yAxisRangeDb);
				bufferArray[2] = SlotFreqs[UserSlotIndex.RealAsIntValue];
				bufferArray[3] = userPointDifference;
			}
			else
			{
				// One group of four values per source, in the same x, y, frequency, dB order as
				// difference mode.
				bufferArray = new double[MaxPlots * 2 * Graph.SourceInfoList.Count];
				double[] userSlotDbArray = new double[MaxPlots];
				for (int i = 0; i < userSlotDbArray.Length; i++)
				{
					// Negative infinity until the user slot is reached, so any reading there
					// replaces it.
					userSlotDbArray[i] = double.NegativeInfinity;
				}

				for (int s = 0; s < MaxPlots && s < Graph.SourceInfoList.Count; s++)
				{
					MeterEntry firstInfo = Graph.SourceInfoList[s].FirstMeter;
					double[] yValues = new double[NumSlots];

					for (int i = 0; i < NumSlots; i++)
					{
						// 20·log10 of the raw reading: 1.0 gives 0 dB and 0.001 gives -60 dB.
						double currentValue = XAxisMinFreq * System.Math.Log10(
							MeterSlots.GetRawDspMeterValueByIndex(firstInfo.MeterNum + i, (int)firstInfo.MeterType));

						// Update peak point.
						if (currentValue > minSeparationDb)
						{
							if (s_xVals[i] > 0.0 && s_xVals[i] <= 1.0)
							{
								minSeparationDb = currentValue;
								currentMaxPointIndex = i;
								currentMaxPointPlotIndex = s;
							}
						}

						if (i == UserSlotIndex.RealAsIntValue && currentValue > userSlotDbArray[s])
						{
							userSlotDbArray[s] = currentValue;
						}

						// Update value.
						yValues[i] = 1 - (currentValue - m_yAxisMinDb) / m_yAxisRangeDb;
					}

					if (s == 0)
					{
						LeftYValues = yValues;
					}
					else
					{
						RightYValues = yValues;
					}
				}

				for (int s = 0; s < Graph.SourceInfoList.Count; s++)
				{
					double userYValue = SlotFreqs[UserSlotIndex.RealAsIntValue];
					bufferArray[s * MaxPlots * 2] = XValues[UserSlotIndex.RealAsIntValue];
					bufferArray[s * MaxPlots * 2 + 1] = 1.0 - ((userSlotDbArray[s] - m_yAxisMinDb) / m_yAxisRangeDb);
					bufferArray[s * MaxPlots * 2 + 2] = userYValue;
					bufferArray[s * MaxPlots * 2 + 3] = userSlotDbArray[s];
				}
			}

			peakValue = new double[MaxPlots * 2 + 1]; // Peak x, y, freq, db, plot index.
			peakValue[0] = XValues[currentMaxPointIndex];
			peakValue[1] = 1.0 - ((minSeparationDb - m_yAxisMinDb) / m_yAxisRangeDb);
			peakValue[2] = SlotFreqs[currentMaxPointIndex];
			peakValue[3] = minSeparationDb;
			peakValue[4] = currentMaxPointPlotIndex;

			MaxPoint = peakValue;
			UserPoint = bufferArray;
		}

		public void UpdateUserTime()
		{
			OnPropertyChanged(nameof(UserTimePosition));
		}

		/// <summary>
		/// Scales a slot's normalised position to pixels: x 0.5 with a width of 800 gives 400.
		/// </summary>
		public double GetXPlotValue(int slot, double graphWidth)
		{
			return s_xVals[slot] * graphWidth;
		}

	}
}
