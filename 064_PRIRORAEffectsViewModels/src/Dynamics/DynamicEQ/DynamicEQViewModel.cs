/*
 * Builds a dynamic EQ view model whose band count follows the rack type, and adds the bands,
 * graphs, sidechain-listen and page switches, and optional paged controls as children. Each band's
 * selection event sets SelectedBand. That setter moves the LED-change handlers to the new band and
 * then picks which graph calculation to expose. A legend string follows the first lit
 * sidechain-listen switch. LoadInScope loads the scoped children first and then builds this
 * object's own named assigner controls.
 */
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.Utils;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Serialization;

namespace PRIRORA.Effects.ViewModels.Dynamics.DynamicEQ
{
	public class DynamicEQViewModel : ContainerViewModel, ILoadsInAssignerScope
	{
		readonly EffectsRackType rackType;
		public DynamicEQViewModel(
EffectsRackType type = EffectsRackType.DynamicEQ,
bool makeStringVms = false,
bool makePagedCtrls = true,
bool makeGainSelectionFns = false,
bool stringVmsInputTextIncludesUnits = true
)
		{
			// Starts as an empty string so the legend is never null before any switch changes;
			// UpdateSelectedScListenLegend also falls back to "".
			selectedScListenLegend = "";

			rackType = type;

			// DynamicEQ2 gives 2 bands, DynamicEQ gives 4, and any other rack type gives 1.
			int numBands =
				type == EffectsRackType.DynamicEQ2
				? 2
				: type == EffectsRackType.DynamicEQ
				? 4
				: 1;

			if ( makeGainSelectionFns )
			{
				new DynamicEQGainSelectionFunctions( type );
			}

			// Bands are numbered from 1, so four bands get the numbers 1 to 4.
			Bands = Enumerable.Range( 1, numBands ).Select( n => new DynamicEQBandViewModel( n, makeStringVms, stringVmsInputTextIncludesUnits ) ).BuildReadOnlyObservableCollection();
			AddChildren( Bands );

			ScListenPreEQ = new LedSwitchAssignerControlViewModel();

			// Band switches come first in band order, with ScListenPreEQ last. This order decides
			// whose legend wins when several are lit. ScListenPreEQ must already exist here, and
			// ScListenMultiSwitch below depends on this array.
			scListenSwitches = Bands.Select( ( b ) => b.ScListen ).Concat( new LedSwitchAssignerControlViewModel[] { ScListenPreEQ } ).ToArray();

			// The four graphs share one band count and differ only by their prefix string.
			AddChildren
				(
					PerBandResetMultiSwitch = new MultiSwitchViewModel( Bands.Select( ( b ) => b.Reset ) ),
					ScListenPreEQ,
					ScListenCycle = new LedSwitchAssignerControlViewModel(),
					ScListenMultiSwitch = new MultiSwitchViewModel( scListenSwitches ),
					BelowThreshGraph = new DynamicEQGraphViewModel( numBands, "BelowThresh." ),
					AboveThreshGraph = new DynamicEQGraphViewModel( numBands, "AboveThresh." ),
					StaticGainGraph = new DynamicEQGraphViewModel( numBands, "StaticGain." ),
					MaxDynamicGainGraph = new DynamicEQGraphViewModel( numBands, "MaxDynamicGain." ),
					MeteredGraph = new DynamicEQMeteredGraphViewModel( numBands ),
					UseExternalKey = new LedSwitchAssignerControlViewModel(),
					ScSolo = new LedSwitchAssignerControlViewModel(),
					SelectBandPage = new LedSwitchAssignerControlViewModel(),
					SelectThresholdPage = new LedSwitchAssignerControlViewModel(),
					SelectRangePage = new LedSwitchAssignerControlViewModel(),
					SelectGainPage = new LedSwitchAssignerControlViewModel()
				);

			// When makePagedCtrls is false, PagedCtrls stays null, so readers of it must allow for
			// that.
			if ( makePagedCtrls )
			{
				// Each slot gets its index as a text suffix, "0" to "7".
				PagedCtrls = Enumerable.Range( 0, NumPagedControls ).Select( ( n ) => new PagedCtrlViewModel( n.ToString() ) ).BuildReadOnlyObservableCollection();

				AddChildren( PagedCtrls );
			}

			foreach ( DynamicEQBandViewModel band in Bands )
			{
				band.BecomesSelected += OnBandBecomesSelected;
			}

			foreach ( LedSwitchAssignerControlViewModel scListen in scListenSwitches )
			{
				// Any LED change on any sidechain-listen switch recomputes the shown legend.
				scListen.BoolLedStateChanged += UpdateSelectedScListenLegend;
			}
		}

		public EffectsRackType EffectType
		{
			get
			{
				return rackType;
			}
		}

		public MultiSwitchViewModel PerBandResetMultiSwitch { get; }
		readonly LedSwitchAssignerControlViewModel[] scListenSwitches;
		public LedSwitchAssignerControlViewModel ScListenPreEQ { get; }
		public LedSwitchAssignerControlViewModel ScListenCycle { get; }
		public MultiSwitchViewModel ScListenMultiSwitch { get; }

		string selectedScListenLegend;
		public string SelectedScListenLegend
		{
			get
			{
				return selectedScListenLegend;
			}
			set
			{
				if ( selectedScListenLegend != value )
				{
					selectedScListenLegend = value;
					OnPropertyChanged();
				}
			}
		}

		public DynamicEQGraphViewModel BelowThreshGraph { get; }
		public DynamicEQGraphViewModel AboveThreshGraph { get; }
		public DynamicEQGraphViewModel StaticGainGraph { get; }
		public DynamicEQGraphViewModel MaxDynamicGainGraph { get; }
		public DynamicEQMeteredGraphViewModel MeteredGraph { get; }

		public LedSwitchAssignerControlViewModel UseExternalKey { get; }
		public LedSwitchAssignerControlViewModel ScSolo { get; }

		public LedSwitchAssignerControlViewModel SelectBandPage { get; }
		public LedSwitchAssignerControlViewModel SelectThresholdPage { get; }
		public LedSwitchAssignerControlViewModel SelectRangePage { get; }
		public LedSwitchAssignerControlViewModel SelectGainPage { get; }

		/// <summary>
		/// Sets how many paged control slots the constructor creates.
		/// </summary>
		public const int NumPagedControls = 8;
		public ReadOnlyObservableCollection<DynamicEQBandViewModel> Bands { get; }
		public ReadOnlyObservableCollection<PagedCtrlViewModel> PagedCtrls { get; }

		DynamicEQBandViewModel selectedBand;
		public DynamicEQBandViewModel SelectedBand
		{
			get
			{
				return selectedBand;
			}
			set
			{
				// Handlers come off the old band before the swap, so that band's select LEDs no
				// longer drive SelectedBandGraphCalc. They then go onto the new band.
				if ( selectedBand != value )
				{
					if ( selectedBand != null )
					{
						selectedBand.EQ.StaticGain.SelectViewModel.BoolLedStateChanged -= UpdateSelectedBandGraphCalc;
						selectedBand.EQ.GainRange.SelectViewModel.BoolLedStateChanged -= UpdateSelectedBandGraphCalc;
					}

					selectedBand = value;

					if ( selectedBand != null )
					{
						selectedBand.EQ.StaticGain.SelectViewModel.BoolLedStateChanged += UpdateSelectedBandGraphCalc;
						selectedBand.EQ.GainRange.SelectViewModel.BoolLedStateChanged += UpdateSelectedBandGraphCalc;
					}

					// Recomputes at once, because the new band's select LEDs may already be lit
					// and no LED event would fire.
					UpdateSelectedBandGraphCalc();

					OnPropertyChanged();
				}
			}
		}

		MultiEQGraphCalc selectedBandGraphCalc;
		public MultiEQGraphCalc SelectedBandGraphCalc
		{
			get
			{
				return selectedBandGraphCalc;
			}
			set
			{
				if ( selectedBandGraphCalc != value )
				{
					selectedBandGraphCalc = value;
					OnPropertyChanged();
				}
			}
		}

		void UpdateSelectedScListenLegend( object sender = null, EventArgs e = null )
		{
			// Takes the legend of the first lit switch in scListenSwitches order. For example, if
			// band 2 and PreEQ are both lit, band 2's legend is shown. If none is lit, the result
			// is "".
			SelectedScListenLegend = scListenSwitches.FirstOrDefault( ( s ) => s.BoolLedState )?.LongFunctionLegend ?? "";
		}

		void OnBandBecomesSelected( object selectedObj, EventArgs e )
		{
			// A sender that is not a band is ignored, so SelectedBand is left as it was.
			DynamicEQBandViewModel band = selectedObj as DynamicEQBandViewModel;

			if ( band != null )
			{
				SelectedBand = band;
			}
		}

		void UpdateSelectedBandGraphCalc( object sender = null, EventArgs e = null )
		{
			// The static-gain select takes priority. If both LEDs are lit, StaticGainGraph is
			// used, and if neither is lit, or no band is selected, the result is null.
			SelectedBandGraphCalc =
				( SelectedBand == null )
				? null
				: ( SelectedBand.EQ.StaticGain.SelectViewModel.BoolLedState )
				? StaticGainGraph.GraphCalc
				: ( SelectedBand.EQ.GainRange.SelectViewModel.BoolLedState )
				? MaxDynamicGainGraph.GraphCalc
				: null;
		}


		/// <summary>
		/// Virtual, so a subclass can add to it. Children load before the eight switches below are
		/// built under fixed names.
		/// </summary>
		public virtual void LoadInScope( AssignerScope scope )
		{
			LoadAllScopedChildren( scope );

			scope.BuildAssignerControls
				(
					new Dictionary<IBuildsAssignerControl, string>()
					{
						{ ScListenPreEQ, "ScListenPreEQ" },
						{ ScListenCycle, "ScListenCycle" },
						{ UseExternalKey, "UseExternalKey" },
						{ ScSolo, "ScSolo" },
						{ SelectBandPage, "SelectBandPage" },
						{ SelectThresholdPage, "SelectThresholdPage" },
						{ SelectRangePage, "SelectRangePage" },
						{ SelectGainPage, "SelectGainPage" }
					}
				);
		}


		/// <summary>
		/// One paged control slot that builds its two assigner controls under names ending in its
		/// suffix. For example, suffix "3" gives "PagedCtrl3" and "PagedCtrlValueStr3", which keeps
		/// each slot's names distinct.
		/// </summary>
		public class PagedCtrlViewModel : ContainerViewModel, ILoadsInAssignerScope
		{
			readonly string suffix;
			readonly SelectableRealAssignerControlData selectableData;
			readonly ValueDisplayStringViewModel valueStr;

			public PagedCtrlViewModel( string ctrlSuffix )
			{
				suffix = ctrlSuffix;

				AddChildren
					(
					selectableData = new SelectableRealAssignerControlData(),
					valueStr = new ValueDisplayStringViewModel()
					);
			}

			public SelectableRealAssignerControlData SelectableData
			{
				get
				{
					return selectableData;
				}
			}

			public ValueDisplayStringViewModel ValueStr
			{
				get
				{
					return valueStr;
				}
			}

			public void LoadInScope( AssignerScope assignerScope )
			{
				assignerScope.BuildAssignerControls
					(
						new Dictionary<IBuildsAssignerControl, string>()
						{
							{ SelectableData, "PagedCtrl" + suffix },
							{ ValueStr, "PagedCtrlValueStr" + suffix }
						}
					);
			}
		}
	}
}
