using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.Effects.ViewModels.Tools
{
	/// <summary>
	/// View model for Monitor Controller, or StudIO Monitoring via the Effects Rack interface.
	/// </summary>
	public class MultiFormatMonitoringViewModel :
		ContainerViewModel,
		ILoadsInAssignerScope
	{
		#region Constructors
		/// <summary>
		/// Initializes a new instance of the MultiFormatMonitoringViewModel class.
		/// </summary>
		public MultiFormatMonitoringViewModel()
		{
			// Every control is created and added as a child here, before LoadInScope runs, so the
			// properties are never null when LoadInScope builds the assigner controls from them.
			AddChildren(
				InvertLeft = new LedSwitchAssignerControlViewModel(),
				MonoState = new LedSwitchAssignerControlViewModel(),
				MonoFromLeft = new LedSwitchAssignerControlViewModel(),
				MonoFromRight = new LedSwitchAssignerControlViewModel(),
				MonoFromLeftAndRight = new LedSwitchAssignerControlViewModel(),
				MonoToLeft = new LedSwitchAssignerControlViewModel(),
				MonoToRight = new LedSwitchAssignerControlViewModel(),
				MonoToLeftAndRight = new LedSwitchAssignerControlViewModel(),
				LeftRightReverse = new LedSwitchAssignerControlViewModel(),
				MainFolddown = new LedSwitchAssignerControlViewModel(),
				AlternateFolddown = new LedSwitchAssignerControlViewModel(),
				FolddownState = new LedSwitchAssignerControlViewModel(),
				BassManagementState = new LedSwitchAssignerControlViewModel(),
				BassManagementCrossoverFreq = new SelectableRealAssignerControlData(),
				BassManagementCrossoverFreqLabel = new LabelDisplayViewModel(),
				BassManagementLevel = new SelectableRealAssignerControlData(),
				BassManagementLevelLabel = new LabelDisplayViewModel(),
				BassManagementVisible = new LedSwitchAssignerControlViewModel(),
				Mute = new LedSwitchAssignerControlViewModel(),
				Solo = new LedSwitchAssignerControlViewModel()
				);

			// Three low-pass order buttons are created, although the property comment names only
			// two values. LoadInScope registers them as "BassManagementLpOrder.0" to
			// "BassManagementLpOrder.2", so changing the count changes which command names are
			// registered.
			AddChildren(bassManagementLpOrder = Enumerable.Range(0, 3).Select(index => new LedSwitchAssignerControlViewModel()).ToArray());
			// Three high-pass order buttons, registered as "BassManagementHpOrder.0" to
			// "BassManagementHpOrder.2". The array is readonly and has no setter, so its length is
			// fixed once constructed.
			AddChildren(bassManagementHpOrder = Enumerable.Range(0, 3).Select(index => new LedSwitchAssignerControlViewModel()).ToArray());
			// Six leg mute buttons, one per monitor leg, registered as "MuteLeg.0" to "MuteLeg.5"
			// in array order. Reordering this array changes which leg each button drives.
			AddChildren(muteLeg = Enumerable.Range(0, 6).Select(index => new LedSwitchAssignerControlViewModel()).ToArray());
		}
		#endregion
		#region Parameterless Properties
		/// <summary>
		/// Gets a value indicating the type of effect within the effects rack.
		/// </summary>
		public EffectsRackType EffectType { get { return EffectsRackType.MultiFormatMonitoring; } }
		/// <summary>
		/// Gets the 'Invert' button.
		/// </summary>
		public LedSwitchAssignerControlViewModel InvertLeft { get { return invertLeft; } private set { invertLeft = value; } }
		/// <summary>
		/// Gets the 'Mono' button in 'state' mode.
		/// </summary>
		public LedSwitchAssignerControlViewModel MonoState { get { return monoState; } private set { monoState = value; } }
		/// <summary>
		/// Gets the 'Mono from left' button.
		/// </summary>
		public LedSwitchAssignerControlViewModel MonoFromLeft { get { return monoFromLeft; } private set { monoFromLeft = value; } }
		/// <summary>
		/// Gets the 'Mono from right' button.
		/// </summary>
		public LedSwitchAssignerControlViewModel MonoFromRight { get { return monoFromRight; } private set { monoFromRight = value; } }
		/// <summary>
		/// Gets the 'Mono from left and right' button.
		/// </summary>
		public LedSwitchAssignerControlViewModel MonoFromLeftAndRight { get { return monoFromLeftAndRight; } private set { monoFromLeftAndRight = value; } }
		/// <summary>
		/// Gets the 'Mono to left' button.
		/// </summary>
		public LedSwitchAssignerControlViewModel MonoToLeft { get { return monoToLeft; } private set { monoToLeft = value; } }
		/// <summary>
		/// Gets the 'Mono to right' button.
		/// </summary>
		public LedSwitchAssignerControlViewModel MonoToRight { get { return monoToRight; } private set { monoToRight = value; } }
		/// <summary>
		/// Gets the 'Mono to left and right' button.
		/// </summary>
		public LedSwitchAssignerControlViewModel MonoToLeftAndRight { get { return monoToLeftAndRight; } private set { monoToLeftAndRight = value; } }
		/// <summary>
		/// Gets the 'Left - right reverse' button.
		/// </summary>
		public LedSwitchAssignerControlViewModel LeftRightReverse { get { return leftRightReverse; } private set { leftRightReverse = value; } }
		/// <summary>
		/// Gets the 'Main folddown' button.
		/// </summary>
		public LedSwitchAssignerControlViewModel MainFolddown { get { return mainFolddown; } private set { mainFolddown = value; } }
		/// <summary>
		/// Gets the 'Alternate folddown' button.
		/// </summary>
		public LedSwitchAssignerControlViewModel AlternateFolddown { get { return alternateFolddown; } private set { alternateFolddown = value; } }
		/// <summary>
		/// Gets the 'Folddown' button.
		/// </summary>
		public LedSwitchAssignerControlViewModel FolddownState { get { return folddownState; } private set { folddownState = value; } }
		/// <summary>
		/// Gets the 'Xover State' button.
		/// </summary>
		public LedSwitchAssignerControlViewModel BassManagementState { get { return bassManagementState; } private set { bassManagementState = value; } }
		/// <summary>
		/// Gets the 'Xover Visible' button.
		/// </summary>
		public LedSwitchAssignerControlViewModel BassManagementVisible { get { return bassManagementVisible; } private set { bassManagementVisible = value; } }
		/// <summary>
		/// Gets the 'Xover Freq' control.
		/// </summary>
		public SelectableRealAssignerControlData BassManagementCrossoverFreq { get { return bassManagementCrossoverFreq; } private set { bassManagementCrossoverFreq = value; } }
		/// <summary>
		/// Gets the label for the 'Xover Freq' control.
		/// </summary>
		public LabelDisplayViewModel BassManagementCrossoverFreqLabel { get { return bassManagementCrossoverFreqLabel; } private set { bassManagementCrossoverFreqLabel = value; } }
		/// <summary>
		/// Gets the 'Xover Level' control.
		/// </summary>
		public SelectableRealAssignerControlData BassManagementLevel { get { return bassManagementLevel; } private set { bassManagementLevel = value; } }
		/// <summary>
		/// Gets the label for the 'Xover Level' control.
		/// </summary>
		public LabelDisplayViewModel BassManagementLevelLabel { get { return bassManagementLevelLabel; } private set { bassManagementLevelLabel = value; } }
		/// <summary>
		/// Gets the 'Xover LP Order' buttons. The first is '6', the second is '12'.
		/// </summary>
		public LedSwitchAssignerControlViewModel[] BassManagementLpOrder { get { return bassManagementLpOrder; } }
		/// <summary>
		/// Gets the 'Xover HP Order' buttons. The first is '6', the second is '12'.
		/// </summary>
		public LedSwitchAssignerControlViewModel[] BassManagementHpOrder { get { return bassManagementHpOrder; } }
		/// <summary>
		/// Gets the 'Mute' check box.
		/// </summary>
		public LedSwitchAssignerControlViewModel Mute { get { return mute; } private set { mute = value; } }
		/// <summary>
		/// Gets the 'Solo' check box.
		/// </summary>
		public LedSwitchAssignerControlViewModel Solo { get { return solo; } private set { solo = value; } }
		/// <summary>
		/// Gets the monitor leg mute buttons
		/// </summary>
		public LedSwitchAssignerControlViewModel[] MuteLeg { get { return muteLeg ; } }
		#endregion
		
		#region Methods
		/// <summary>
		/// Links the sub-view models to the supplied assigner scope for driving them.
		/// </summary>
		/// <param name="assignerScope">Assigner scope that receives notifications of
		/// value changes from SCP for this effect type.</param>
		public void LoadInScope(AssignerScope assignerScope)
		{
			// The string on each entry is the fixed control name that the console uses to match
			// this control. Renaming a property is safe, but editing a string breaks the link with
			// the console. The dictionary throws on a duplicate key, so each control object can
			// appear only once.
			Extensions.BuildAssignerControls(assignerScope, new Dictionary<IBuildsAssignerControl, string>
				{
					{ InvertLeft, "InvertLeft" },
					{ MonoState, "MonoState" },
					{ MonoFromLeft, "MonoFromLeft" },
					{ MonoFromRight, "MonoFromRight" },
					{ MonoFromLeftAndRight, "MonoFromLeftAndRight" },
					{ MonoToLeft, "MonoToLeft" },
					{ MonoToRight, "MonoToRight" },
					{ MonoToLeftAndRight, "MonoToLeftAndRight" },
					{ LeftRightReverse, "LeftRightReverse" },
					{ MainFolddown, "MainFolddown" },
					{ AlternateFolddown, "AlternateFolddown" },
					{ FolddownState, "FolddownState" },
					{ BassManagementState, "BassManagementState" },
					{ BassManagementCrossoverFreq, "BassManagementCrossoverFreq" },
					{ BassManagementCrossoverFreqLabel, "BassManagementCrossoverFreqLabel" },
					{ BassManagementLevel, "BassManagementLevel" },
					{ BassManagementLevelLabel, "BassManagementLevelLabel" },
					{ BassManagementVisible, "BassManagementVisible" },
					{ Mute, "Mute" },
					{ Solo, "Solo" }
				});

			// Builds the names from the family prefix and the zero-based array index. For example,
			// MuteLeg[2] with "MuteLeg." becomes "MuteLeg.2". ToDictionary keys on the view model
			// and would throw if the same instance appeared twice in one array.
			Action<IEnumerable<IBuildsAssignerControl>, string> addCommand = (vms, commandFamily) => Extensions.BuildAssignerControls(assignerScope, vms.Select((vm, i) => new { vm, i }).ToDictionary(y => y.vm, y => commandFamily + y.i.ToString()));
			// The trailing dot is part of the prefix. Without it the names would run together,
			// giving "BassManagementLpOrder0".
			addCommand(BassManagementLpOrder, "BassManagementLpOrder.");
			addCommand(BassManagementHpOrder, "BassManagementHpOrder.");
			addCommand(MuteLeg, "MuteLeg.");
		}
		#endregion

		#region Private Fields
		/// <summary>
		/// These fields are assigned only through the private setters in the constructor, so they
		/// are not reassigned once construction finishes.
		/// </summary>
		private LedSwitchAssignerControlViewModel invertLeft;
		private LedSwitchAssignerControlViewModel monoState;
		private LedSwitchAssignerControlViewModel monoFromLeft;
		private LedSwitchAssignerControlViewModel monoFromRight;
		private LedSwitchAssignerControlViewModel monoFromLeftAndRight;
		private LedSwitchAssignerControlViewModel monoToLeft;
		private LedSwitchAssignerControlViewModel monoToRight;
		private LedSwitchAssignerControlViewModel monoToLeftAndRight;
		private LedSwitchAssignerControlViewModel leftRightReverse;
		private LedSwitchAssignerControlViewModel mainFolddown;
		private LedSwitchAssignerControlViewModel alternateFolddown;
		private LedSwitchAssignerControlViewModel folddownState;
		private LedSwitchAssignerControlViewModel bassManagementState;
		private LedSwitchAssignerControlViewModel bassManagementVisible;
		private SelectableRealAssignerControlData bassManagementCrossoverFreq;
		private LabelDisplayViewModel bassManagementCrossoverFreqLabel;
		private SelectableRealAssignerControlData bassManagementLevel;
		private LabelDisplayViewModel bassManagementLevelLabel;
		private readonly LedSwitchAssignerControlViewModel[] bassManagementLpOrder;
		private readonly LedSwitchAssignerControlViewModel[] bassManagementHpOrder;
		private LedSwitchAssignerControlViewModel mute;
		private LedSwitchAssignerControlViewModel solo;
		private readonly LedSwitchAssignerControlViewModel[] muteLeg;
		#endregion
	}
}
