/*
 * Builds a true peak meter panel from two real-valued controls, a peak-hold reset switch, six
 * signal meters and six peak-hold meters, plus optional label and value-display pairs. The
 * constructor creates the controls, then both meter arrays, and then pairs them index by index
 * into MeterBars. It then subscribes to each signal meter's validity event, so NumActiveMeterBars
 * tracks how many signal meters have valid output. LoadInScope registers the fixed controls,
 * whichever optional ones exist, and every meter under an indexed name.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.NetworkTypes;

namespace PRIRORA.Effects.ViewModels.Tools
{
	public class TruePeakMeterViewModel : ContainerViewModel, ILoadsInAssignerScope
	{
		public TruePeakMeterViewModel(bool makeLabelViewModels = false, bool makeValueDisplayStringViewModels = false, string bannerImageFileName = "")
		{
			BannerImageFileName = bannerImageFileName;
			// ReleaseReal and TargetReal must exist before CreateMeterBars runs, because each bar
			// copies these references; if they were created later, every bar would hold null.
			AddChildren(new UIFramework.ViewModel[]
			{
				ReleaseReal = new RealAssignerControlViewModel(),
				TargetReal = new RealAssignerControlViewModel(),
				ResetPeakHold = new LedSwitchAssignerControlViewModel()
			});
			// When this flag is false, ReleaseLabel and TargetLabel stay null, which is why
			// LoadInScope checks them before registering.
			if (makeLabelViewModels)
			{
				AddChildren(new UIFramework.ViewModel[]{ ReleaseLabel = new LabelDisplayViewModel(), TargetLabel = new LabelDisplayViewModel()});
			}
			if (makeValueDisplayStringViewModels)
			{
				AddChildren(new UIFramework.ViewModel[]{ ReleaseValueDisplayString = new ValueDisplayStringViewModel(), TargetValueDisplayString = new ValueDisplayStringViewModel()});
			}
			// The two separate calls give two distinct sets of six meters. Both arrays must be
			// filled before CreateMeterBars indexes into them.
			signalMeters = CreateMeters();
			AddChildren(signalMeters);
			peakHoldMeters = CreateMeters();
			AddChildren(peakHoldMeters);
			CreateMeterBars();
			// Only the signal meters are subscribed, so only their validity changes move
			// NumActiveMeterBars.
			foreach (MeterViewModel meter in signalMeters)
			{
				meter.OutputValidityChanged += OnMeterOutputValidityChanged;
			}

			// Sets the starting count, since no validity event has fired yet.
			UpdateNumActiveMeterBars();
		}

		public TruePeakMeterViewModel() : this(false, false, "")
		{
		}

		//true peak meter bottom set, level increasing upwards
		public static readonly double[] ScaleTextLabelValues = {-60, -40, -36, -28, -21, -18, -15, -12, -9, -6, -3, 0, 3};

		//true peak meter bottom set, level increasing upwards
		public static readonly double[] ScaleLineMarkerValues = { -60, -50, -40, -38, -36, -32, -28, -24.5, -21, -18, -15, -12, -9, -6, -3, 0, 3 };

		public EffectsRackType EffectType => EffectsRackType.TruePeakMeter;

		private string bannerImageFileName;
		public string BannerImageFileName
		{
			get { return bannerImageFileName; }
			private set { bannerImageFileName = value; }
		}

		private ValueDisplayStringViewModel releaseValueDisplayString;
		public ValueDisplayStringViewModel ReleaseValueDisplayString
		{
			get { return releaseValueDisplayString; }
			private set { releaseValueDisplayString = value; }
		}

		private RealAssignerControlViewModel releaseReal;
		public RealAssignerControlViewModel ReleaseReal
		{
			get { return releaseReal; }
			private set { releaseReal = value; }
		}

		private LabelDisplayViewModel releaseLabel;
		public LabelDisplayViewModel ReleaseLabel
		{
			get { return releaseLabel; }
			private set { releaseLabel = value; }
		}

		private ValueDisplayStringViewModel targetValueDisplayString;
		public ValueDisplayStringViewModel TargetValueDisplayString
		{
			get { return targetValueDisplayString; }
			private set { targetValueDisplayString = value; }
		}

		private RealAssignerControlViewModel targetReal;
		public RealAssignerControlViewModel TargetReal
		{
			get { return targetReal; }
			private set { targetReal = value; }
		}

		private LabelDisplayViewModel targetLabel;
		public LabelDisplayViewModel TargetLabel
		{
			get { return targetLabel; }
			private set { targetLabel = value; }
		}

		private LedSwitchAssignerControlViewModel resetPeakHold;
		public LedSwitchAssignerControlViewModel ResetPeakHold
		{
			get { return resetPeakHold; }
			private set { resetPeakHold = value; }
		}

		private readonly MeterViewModel[] signalMeters;
		private readonly MeterViewModel[] peakHoldMeters;

		private ReadOnlyObservableCollection<MeterBar> meterBars;
		public ReadOnlyObservableCollection<MeterBar> MeterBars
		{
			get { return meterBars; }
			private set { meterBars = value; }
		}

		private int numActiveMeterBars;
		public int NumActiveMeterBars
		{
			get { return numActiveMeterBars; }
			// Returns early when the value is equal, so recounting to an unchanged number, for
			// example 4 again, raises no PropertyChanged.
			set
			{
				if (numActiveMeterBars == value)
				{
					return;
				}
				numActiveMeterBars = value;
				OnPropertyChanged(nameof(NumActiveMeterBars));
			}
		}

		/// <summary>
		/// Sets the size of both meter arrays and of MeterBars. The scope names therefore run from
		/// SignalMeter0 to SignalMeter5 and from PeakHoldMeter0 to PeakHoldMeter5.
		/// </summary>
		public const int NumMeters = 6;

		private MeterViewModel[] CreateMeters()
		{
			// The index is ignored; each slot gets a fresh MeterViewModel.
			return Enumerable.Range(0, NumMeters).Select(index => new MeterViewModel()).ToArray();
		}

		private void CreateMeterBars()
		{
			// The inner ObservableCollection is wrapped read-only, so outside code can observe the
			// bars but cannot add or remove them.
			MeterBars = new ReadOnlyObservableCollection<MeterBar>(new ObservableCollection<MeterBar>(Enumerable.Range(0, NumMeters).Select(CreateMeterBar)));
		}

		private void UpdateNumActiveMeterBars()
		{
			// Counts the signal meters whose OutputValid equals OutputValidity.OutputValid; for
			// example, 4 valid meters out of 6 gives 4.
			NumActiveMeterBars = signalMeters.Count(meter => meter.OutputValid == OutputValidity.OutputValid);
		}

		private void OnMeterOutputValidityChanged(object sender, EventArgs e)
		{
			UpdateNumActiveMeterBars();
		}

		public void LoadInScope(AssignerScope assignerScope)
		{
			assignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
			{
				{ReleaseReal, "ReleaseReal"},
				{TargetReal, "TargetReal"},
				{ResetPeakHold, "ResetPeakHold"}
			});
			
			// The label and value-display controls exist only when their constructor flags were
			// set, so null ones are skipped.
			if(ReleaseLabel != null)
			{
				assignerScope.BuildAssignerControl(ReleaseLabel, "ReleaseLabel");
			}
			if(ReleaseValueDisplayString != null)
			{
				assignerScope.BuildAssignerControl(ReleaseValueDisplayString, "ReleaseValueDisplayString");
			}
			if(TargetLabel != null)
			{
				assignerScope.BuildAssignerControl(TargetLabel, "TargetLabel");
			}
			if(TargetValueDisplayString != null)
			{
				assignerScope.BuildAssignerControl(TargetValueDisplayString, "TargetValueDisplayString");
			}
			
			// Keys come from GetSignalMeter and values from the index, so meter 2 is registered as
			// "SignalMeter2".
			assignerScope.BuildAssignerControls(Enumerable.Range(0, signalMeters.Length).ToDictionary(GetSignalMeter, index => "SignalMeter" + index));
			assignerScope.BuildAssignerControls(Enumerable.Range(0, peakHoldMeters.Length).ToDictionary(GetPeakHoldMeter, index => "PeakHoldMeter" + index));
		}

		/// <summary>
		/// Pairs the signal meter and peak-hold meter at the same index. Every bar shares the
		/// single ReleaseReal and TargetReal instances.
		/// </summary>
		private MeterBar CreateMeterBar(int index)
		{
			return new MeterBar
			{
				SignalMeter = signalMeters[index],
				PeakHoldMeter = peakHoldMeters[index],
				ReleaseReal = ReleaseReal,
				TargetReal = TargetReal
			};
		}

		/// <summary>
		/// Typed as IBuildsAssignerControl so the method group fits ToDictionary's key selector and
		/// produces the key type that BuildAssignerControls takes.
		/// </summary>
		private IBuildsAssignerControl GetSignalMeter(int index)
		{
			return signalMeters[index];
		}

		private IBuildsAssignerControl GetPeakHoldMeter(int index)
		{
			return peakHoldMeters[index];
		}

		/// <summary>
		/// A plain holder with no change notification; setting one of its properties later raises
		/// no event.
		/// </summary>
		public class MeterBar
		{
			private MeterViewModel signalMeter;
			private MeterViewModel peakHoldMeter;
			private RealAssignerControlViewModel releaseReal;
			private RealAssignerControlViewModel targetReal;

			public MeterViewModel SignalMeter
			{
				get
				{
					return signalMeter;
				}
				set
				{
					signalMeter = value;
				}
			}

			public MeterViewModel PeakHoldMeter
			{
				get
				{
					return peakHoldMeter;
				}
				set
				{
					peakHoldMeter = value;
				}
			}

			public RealAssignerControlViewModel ReleaseReal
			{
				get
				{
					return releaseReal;
				}
				set
				{
					releaseReal = value;
				}
			}

			public RealAssignerControlViewModel TargetReal
			{
				get
				{
					return targetReal;
				}
				set
				{
					targetReal = value;
				}
			}
		}
	}
}
