/*
 * Builds the view model for a combined all-pass and delay panel. The constructor creates one
 * selection LED and a fixed set of child controls, and exposes each one through a read-only
 * property. Load must run after construction: it opens one per-console scope and binds each child
 * to assigner controls under its own name prefix. When the selection LED turns on, the handler
 * tells the shared path presets that the DelayTime section is available under the name Delay.
 */
using PRIRORA.Effects.ViewModels.Other;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.ViewModel;
using PRIRORA.ViewModel.Presets;
using System;
using PRIRORA.ViewModel.Channel;

namespace PRIRORA.ChannelView.ViewModels.Live.DetailsWindow
{
	public class AllPassDelayControlViewModel : SelectablePanelViewModel
	{
		/// <summary>
		/// Shared presets view model from the caller; it is used only to report the DelayTime
		/// section when this panel becomes selected.
		/// </summary>
		private PathPresetsViewModel presets;
		private readonly LedSwitchAssignerControlViewModel selected;
		private readonly AllPassGraphControlViewModel allPassGraphVm;
		private readonly DelayControlGraphViewModel delayGraphVm;
		private readonly LedSwitchAssignerControlViewModel delayInc;
		private readonly LedSwitchAssignerControlViewModel delayDec;
		private readonly LedSwitchAssignerControlViewModel allPassSecondOrder;
		private readonly LedSwitchAssignerControlViewModel allPassPhi;
		private readonly TimeDistanceViewModel delayTime;
		private readonly TimeDistanceViewModel delayDistance;
		private readonly LedSwitchAssignerControlViewModel delayIn;
		private readonly LedSwitchAssignerControlViewModel delayReset;
		private readonly LedSwitchAssignerControlViewModel allPassIn;
		private readonly LedSwitchAssignerControlViewModel allPassReset;
		private readonly AllPassBoxViewModel allPassBox;

		public AllPassDelayControlViewModel( PathPresetsViewModel presets )
		{
			this.presets = presets;

			// The selection LED is kept in SelectableViewControls under the key
			// PolarityDelayButton instead of being added as a child. Its field gets its value
			// inside this initializer, so it is non-null only from this statement onward.
			SelectableViewControls = new System.Collections.Generic.Dictionary<string, LedSwitchAssignerControlViewModel>
			{
				{ "PolarityDelayButton", selected = new LedSwitchAssignerControlViewModel() }
			};

			AddChildren(
				allPassGraphVm = new AllPassGraphControlViewModel(),
				delayGraphVm = new DelayControlGraphViewModel(),
				delayInc = new LedSwitchAssignerControlViewModel(),
				delayDec = new LedSwitchAssignerControlViewModel(),
				allPassSecondOrder = new LedSwitchAssignerControlViewModel(),
				allPassPhi = new LedSwitchAssignerControlViewModel(),
				allPassBox = new AllPassBoxViewModel(),
				delayTime = new TimeDistanceViewModel(),
				delayDistance = new TimeDistanceViewModel(),
				delayIn = new LedSwitchAssignerControlViewModel(),
				delayReset = new LedSwitchAssignerControlViewModel(),
				allPassIn = new LedSwitchAssignerControlViewModel(),
				allPassReset = new LedSwitchAssignerControlViewModel()
			);

			// This subscription must come after the dictionary initializer has assigned the field,
			// or it would hit a null reference. The handler runs on every LED change but acts only
			// when the LED turns on.
			Selected.BoolLedStateChanged += OnSelectedChanged;
		}

		public LedSwitchAssignerControlViewModel Selected => selected;

		public AllPassGraphControlViewModel AllPassGraphVm => allPassGraphVm;
		public DelayControlGraphViewModel DelayGraphVm => delayGraphVm;

		public LedSwitchAssignerControlViewModel DelayInc => delayInc;
		public LedSwitchAssignerControlViewModel DelayDec => delayDec;
		public LedSwitchAssignerControlViewModel AllPassSecondOrder => allPassSecondOrder;
		public LedSwitchAssignerControlViewModel AllPassPhi => allPassPhi;
		public TimeDistanceViewModel DelayTime => delayTime;
		public TimeDistanceViewModel DelayDistance => delayDistance;
		public LedSwitchAssignerControlViewModel DelayIn => delayIn;
		public LedSwitchAssignerControlViewModel DelayReset => delayReset;
		public LedSwitchAssignerControlViewModel AllPassIn => allPassIn;
		public LedSwitchAssignerControlViewModel AllPassReset => allPassReset;

		public AllPassBoxViewModel AllPassBox => allPassBox;

		public override void Load()
		{
			base.Load();

			// The scope is disposed when the block ends, so every child must be loaded or built
			// inside it. With an empty NamePrefix, each name below is formed only from the
			// extensions and names given here.
			using ( AssignerScope nextScope = new AssignerScope { Regularity = AssignerRegularity.PerConsole, Regular = 1, Index = 0, NamePrefix = "" } )
			{
				AllPassGraphVm.LoadInScope( nextScope.Extend( "AllPass." ) );
				DelayGraphVm.LoadInScope( nextScope.Extend( "Delay." ) );

				// These four switches are bound directly in the root scope under their property
				// names via nameof, so renaming a property changes the assigner name it binds to.
				nextScope.BuildAssignerControls(
					new System.Collections.Generic.Dictionary<IBuildsAssignerControl, string>
					{
						{ AllPassPhi, nameof(AllPassPhi) },
						{ AllPassSecondOrder, nameof(AllPassSecondOrder) },
						{ DelayInc, nameof(DelayInc) },
						{ DelayDec, nameof(DelayDec) }
					} );

				DelayTime.LoadInScope( nextScope.Extend( "DelayTimeCtrl." ) );
				DelayDistance.LoadInScope( nextScope.Extend( "DelayDistanceCtrl." ) );

				// The all-pass box is loaded through a prefix-to-loader map, so its names fall
				// under this prefix.
				string prefix = "BayPolarityDelayButton.";
				nextScope.ExtendAndLoad( new System.Collections.Generic.Dictionary<string, ILoadsInAssignerScope> { { prefix, AllPassBox } } );

				// Both bypass groups reuse the names In and Reset. Only the BypassDelay. and
				// BypassAllPass. prefixes keep the two pairs apart, so giving them the same prefix
				// would make the names collide.
				nextScope
					.Extend( "BypassDelay." )
					.BuildAssignerControls(
					new System.Collections.Generic.Dictionary<IBuildsAssignerControl, string>
					{
						{ DelayIn, "In" },
						{ DelayReset, "Reset" }
					} );
				nextScope.Extend( "BypassAllPass." )
						 .BuildAssignerControls(
							 new System.Collections.Generic.Dictionary<IBuildsAssignerControl, string>
							 {
								 { AllPassIn, "In" },
								 { AllPassReset, "Reset" }
							 } );
			}
		}

		/// <summary>
		/// Only the on transition matters: turning the LED off leaves the presets section as it
		/// was.
		/// </summary>
		private void OnSelectedChanged(object sender, EventArgs e)
		{
			if (Selected.BoolLedState)
			{
				presets.SetAvailableSection(PresetUISection.DelayTime, "Delay");
			}
		}
	}
}
