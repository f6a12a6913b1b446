/*
 * Turns transfer-function analyser meter slots into 320-point arrays that a tablet graph can bind
 * to. Each UpdatePhase, UpdateMag, UpdateCoherence and UpdateIR call reads raw DSP values from
 * MeterSlots, starting at the first meter of the matching graph's first source, and replaces the
 * bound array. X positions are recomputed only when the base reports a meter-slot frequency
 * change. UpdateIR also refreshes the delay text and, when the time range changed, the range
 * labels and the 0 ms origin.
 */
using PRIRORA.Effects.ViewModels.Tools.TransferFunctionAnalyser;
using PRIRORA.LiveTabletBridge.MVVM.MeterLevelVms;
using PRIRORA.MeterSlotsLib;
using PRIRORA.NetworkTypes;
using System;
using System.Linq;

namespace PRIRORA.LiveTabletBridge.MVVM.PathProcessing.Effects
{
	public class TabletTfAnalyserViewModel : TfAnalyserViewModel
	{
		/// <summary>
		/// Every value array holds this many points. CentreIndex, 160, is the middle slot used for
		/// the peak offset.
		/// </summary>
		protected const int NumFppoVals = 320;

		protected const double XAxisMinFreq = 20.0;
		protected const double XAxisMaxFreq = 20000.0;
		private const int CentreIndex = NumFppoVals / 2;

		private string m_timeDelayString;

		public string TimeDelayString
		{
			get { return m_timeDelayString; }
			set { m_timeDelayString = value; OnPropertyChanged(nameof(TimeDelayString)); }
		}

		private double[] m_xMeterValue;
		private double[] m_phaseMeterValue;
		private double[] m_magMeterValue;
		private double[] m_irMeterValue;
		private double[] m_coherenceMeterValue;
		private string m_xAxisLabelLeftv;
		private string m_xAxisLabelRight;

		private double m_originPosition;

		public double[] XMeterValues
		{
			get { return m_xMeterValue; }
			private set
			{
				m_xMeterValue = value;
				OnPropertyChanged(nameof(XMeterValues));
			}
		}

		public double[] PhaseMeterValues
		{
			get { return m_phaseMeterValue; }
			private set { m_phaseMeterValue = value; OnPropertyChanged(nameof(PhaseMeterValues)); }
		}

		public double[] MagMeterValues
		{
			get { return m_magMeterValue; }
			private set { m_magMeterValue = value; OnPropertyChanged(nameof(MagMeterValues)); }
		}

		public double[] IRMeterValues
		{
			get { return m_irMeterValue; }
			private set { m_irMeterValue = value; OnPropertyChanged(nameof(IRMeterValues)); }
		}

		public double[] CoherenceMeterValues
		{
			get { return m_coherenceMeterValue; }
			private set { m_coherenceMeterValue = value; OnPropertyChanged(nameof(CoherenceMeterValues)); }
		}

		public string XAxisLabelLeft
		{
			get { return m_xAxisLabelLeftv; }
			set
			{
				m_xAxisLabelLeftv = value;
				OnPropertyChanged(nameof(XAxisLabelLeft));
			}
		}

		public string XAxisLabelRight
		{
			get { return m_xAxisLabelRight; }
			set
			{
				m_xAxisLabelRight = value;
				OnPropertyChanged(nameof(XAxisLabelRight));
			}
		}

		public double OriginPosition
		{
			get { return m_originPosition; }
			private set
			{
				m_originPosition = value;
				OnPropertyChanged(nameof(OriginPosition));
			}
		}

		public TabletTfAnalyserViewModel(bool makeSettingsVm = false, bool makeIrIsVisibleFunction = true)
		:base(makeSettingsVm, makeIrIsVisibleFunction, false)
		{

		}

		/// <summary>
		/// The list is overwritten in place, and ToArray gives XMeterValues a fresh copy each time.
		/// m_xRangeValues starts at 0 and 0, so a first range reading of exactly 0 and 0 counts as
		/// unchanged and leaves the labels unset.
		/// </summary>
		private readonly System.Collections.Generic.List<double> m_xVals = Enumerable.Repeat(0.0, NumFppoVals).ToList();
		private readonly double[] m_xRangeValues = new double[2];

		protected override void OnMeterSlotFreqsCtrlDisplayChanged(object sender, ValueEventArgs args)
		{
			base.OnMeterSlotFreqsCtrlDisplayChanged(sender, args);
			// With any frequency count other than 320, XMeterValues keeps its previous array,
			// which is null before the first match.
			if (MeterSlotFreqs != null && MeterSlotFreqs.Count == NumFppoVals)
			{
				double minLog = Math.Log10(XAxisMinFreq);
				double maxLog = Math.Log10(XAxisMaxFreq);
				for (int i = 0; i < NumFppoVals; i++)
				{
					double freqLog = MeterSlotFreqs[i].Equals(0.0) ? 0.0 : Math.Log10(MeterSlotFreqs[i]);
					// Maps log frequency onto 0 to 1. For example, 20 Hz gives 0, 20 kHz gives 1,
					// and about 632 Hz gives (2.801 - 1.301) / 3 = 0.5. A 0 Hz entry uses 0 as its
					// log and lands at about -0.434.
					m_xVals[i] = (freqLog - minLog) / (maxLog - minLog);
				}

				XMeterValues = m_xVals.ToArray();
			}
		}

		public void UpdatePhase()
		{
			PhaseMeterValues = UpdateYValues(GraphPhase.SourceInfoList);
		}

		public void UpdateMag()
		{
			MagMeterValues = UpdateYValues(GraphMag.SourceInfoList);
		}

		public void UpdateIR()
		{
			IRMeterValues = UpdateImpulseResponseYValues();

			if (MeterMeasuredDelay?.SingleMeterBars != null)
            {
				if (MeterMeasuredDelay.SingleMeterBars?.Count > 0 &&
					MeterMeasuredDelay.SingleMeterBars[0].MeterEntries.Count > 0)
				{
					MeterEntry entry = MeterMeasuredDelay.SingleMeterBars[0].MeterEntries[0];
					// Reads the first entry of the first MeterMeasuredDelay bar and writes it with
					// five decimals. With no bar or entry, the previous text stays.
					TimeDelayString = MeterSlots.GetRawDspMeterValueByIndex(entry.MeterNum, entry.MeterType).ToString("f5");
				}
			}
			
			// Labels and origin are recomputed only when RefreshXRangeValues reports a new pair of
			// values.
			if (RefreshXRangeValues())
			{
				UpdateXRangeDisplay();
			}
		}

		public void UpdateCoherence()
		{
			CoherenceMeterValues = UpdateYValues(GraphCoh.SourceInfoList);
		}

		public void CopyToRef()
		{
			if (MeterMeasuredDelay?.SingleMeterBars != null && MeterMeasuredDelay.SingleMeterBars.Count > 0 &&
				MeterMeasuredDelay.SingleMeterBars[0].MeterEntries.Count > 0 )
			{
				MeterEntry entry = MeterMeasuredDelay.SingleMeterBars[0].MeterEntries[0];

				double deviceDelay = MeterSlots.GetRawDspMeterValueByIndex(entry.MeterNum, entry.MeterType);
				// If the command is missing or refuses the value, nothing happens.
				if (SetRefDelayCommand != null && SetRefDelayCommand.CanExecute(deviceDelay))
					SetRefDelayCommand.Execute(deviceDelay);
			}
		}

		private double[] UpdateYValues(System.Collections.Generic.List<MeterGraphPrepareEventArgs.SourceInfo> source)
		{
			double[] yMeterValues = new double[NumFppoVals];

			// A null or empty source yields 320 zeros rather than null.
			if (source == null || source.Count == 0)
			{
				return yMeterValues;
			}

			short meterType = source[0].FirstMeter.MeterType;
			int meterNum = source[0].FirstMeter.MeterNum;
			int numMeters = source[0].NumMeters;

			// Reads meterNum, meterNum + 1 and so on, all of one meter type. Slots at or past
			// NumMeters stay 0, NaN readings become 0, and meters past the 320th are ignored.
			for (int i = 0; i < NumFppoVals; i++)
			{
				if (i < numMeters)
				{
					double valueAsDouble = MeterSlots.GetRawDspMeterValueByIndex(meterNum + i, meterType);
					yMeterValues[i] = double.IsNaN(valueAsDouble) ? 0.0 : valueAsDouble;
				}
				else
				{
					yMeterValues[i] = 0.0;
				}
			}
			
			return yMeterValues;
		}

		private double[] UpdateImpulseResponseYValues()
		{
			double[] yMeterValues = new double[NumFppoVals];

			System.Collections.Generic.List<MeterGraphPrepareEventArgs.SourceInfo> source = GraphIr.SourceInfoList;
			if (source == null || source.Count == 0)
			{
				return yMeterValues;
			}

			short meterType = source[0].FirstMeter.MeterType;
			int meterNum = source[0].FirstMeter.MeterNum;
			int numMeters = source[0].NumMeters;

			// In linear mode raw values are kept and the peak is the largest magnitude. Otherwise
			// each value becomes 20·log10 (XAxisMinFreq is 20.0), and non-positive inputs become
			// -999.
			bool irIsLinear = IrDisplayMode.Value == TfAnalyserIrDisplayMode.Linear;

			double minValue = irIsLinear ? 0.0 : -999.0;			// 0.0 for IR, -999.0 for IRL.
			bool dbConversionNeeded = IrDisplayMode.Value != TfAnalyserIrDisplayMode.Linear;

			// The final scaling is inverted. Linear 1 maps to 0 and -1 maps to 1, while 0 dB maps
			// to 0 and -80 dB maps to 1. A -999 filler maps to about 12.49.
			double irOffset, irOverallRange;
			if (IrDisplayMode.Value == TfAnalyserIrDisplayMode.Linear)
			{
				irOffset = -1.0;
				irOverallRange = 2.0;
			}
			else
			{
				irOffset = -80.0;
				irOverallRange = 80.0;
			}

			// The strict greater-than means ties keep the earliest index. If nothing beats
			// minValue, the peak stays at index 0.
			double maxValue = minValue;
			int maxIndex = 0;

			for (int i = 0; i < NumFppoVals; i++)
			{
				if (i < numMeters)
				{
					double valueAsDouble = MeterSlots.GetRawDspMeterValueByIndex(meterNum + i, meterType);
					if (double.IsNaN(valueAsDouble))
					{
						yMeterValues[i] = minValue;
					}
					else if (dbConversionNeeded)
					{
						// For example, 0.1 gives 20 × -1 = -20 dB, which later scales to 1 - (-20
						// + 80) / 80 = 0.25.
						yMeterValues[i] = valueAsDouble > 0.0 ? XAxisMinFreq * Math.Log10(valueAsDouble) : minValue;

						if (yMeterValues[i] > maxValue)
						{
							maxValue = yMeterValues[i];
							maxIndex = i;
						}
					}
					else
					{
						yMeterValues[i] = valueAsDouble;

						double tempValue = Math.Abs(yMeterValues[i]);
						if (tempValue > maxValue)
						{
							maxValue = tempValue;
							maxIndex = i;
						}
					}
				}
				else
				{
					yMeterValues[i] = minValue;
				}

				// Scale the value into the range 0 to 1.
				yMeterValues[i] = 1.0 - ((yMeterValues[i] - irOffset) / irOverallRange);
			}

			// For example, a peak at slot 175 gives 15, and the fallback index 0 gives -160.
			IrPeakValueMeterSlotOffsetFromCentre = maxIndex - CentreIndex;

			return yMeterValues;
		}

		private bool RefreshXRangeValues()
		{
			System.Collections.Generic.List<MeterGraphPrepareEventArgs.SourceInfo> source = GraphIrRange.SourceInfoList;
			if (source == null || source.Count == 0 || source[0] == null)
			{
				return false;
			}

			short meterType = source[0].FirstMeter.MeterType;
			int meterNum = source[0].FirstMeter.MeterNum;
			// The range needs exactly two meters, read as the left and right edge values.
			if (source[0].NumMeters != 2)
			{
				return false;
			}

			double[] tempValues =
			{
				MeterSlots.GetRawDspMeterValueByIndex(meterNum, meterType),
				MeterSlots.GetRawDspMeterValueByIndex(meterNum + 1, meterType)
			};

			// double.Equals treats NaN as equal to NaN, so a range that stays NaN is not reported
			// as a change.
			if (tempValues[0].Equals(m_xRangeValues[0]) && tempValues[1].Equals(m_xRangeValues[1]))
			{
				return false;
			}

			m_xRangeValues[0] = tempValues[0];
			m_xRangeValues[1] = tempValues[1];

			return true;
		}

		private void UpdateXRangeDisplay()
		{
			// The format gives 1.5 as "+1.50", -2 as "-2.00" and 0 as "0". NaN shows as an empty
			// label, and each label is reassigned only when its text differs.
			string leftWrittenValue = double.IsNaN(m_xRangeValues[0]) ? string.Empty : m_xRangeValues[0].ToString("+0.00;-0.00;0");
			string rightWrittenValue = double.IsNaN(m_xRangeValues[1]) ? string.Empty : m_xRangeValues[1].ToString("+0.00;-0.00;0");

			if (XAxisLabelLeft != leftWrittenValue)
			{
				XAxisLabelLeft = leftWrittenValue;
			}
			
			if (XAxisLabelRight != rightWrittenValue)
			{
				XAxisLabelRight = rightWrittenValue;
			}

			// calculate 0ms origin position
			if (m_xRangeValues[0] <= 0 && 0 <= m_xRangeValues[1])
			{
				// For example, a range of -5 to 15 places 0 ms at 5 / 20 = 0.25.
				OriginPosition = (0 - m_xRangeValues[0]) / (m_xRangeValues[1] - m_xRangeValues[0]);
			}
			else
			{
				OriginPosition = -1.0; // Off the screen.
			}
		}

		protected override void UpdateIrManipulationFunctionsValidity(IrManipulation? irManipulation = null)
		{
			// With no argument every IR manipulation function is refreshed. With one, only that
			// key's function is refreshed from its stored input validity.
			foreach (var kv in m_irManipulationFunctions.Where(kv=>!irManipulation.HasValue || kv.Key == irManipulation.Value))
			{
				kv.Value.SetInputValidity(m_irManipulationInputValidities[kv.Key],true);
			}
		}
	}
}
