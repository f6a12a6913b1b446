namespace PRIRORA.ViewModel.Effects.Other
{
	using System.Collections.Generic;
	using System.Linq.Expressions;

	using PRIRORA.NetworkTypes;
	using PRIRORA.UIFramework;
	using PRIRORA.UIFramework.Assigner;
	using PRIRORA.ViewModel.Helpers;

	/// <summary>Defines the <see cref="BassAmpViewModel"/> type.</summary>
	public class BassAmpViewModel : ContainerViewModel, ILoadsInAssignerScope
	{
		#region Fields

		SelectableRealAssignerControlData drive;
		SelectableRealAssignerControlData presence;
		SelectableRealAssignerControlData blend;
		SelectableRealAssignerControlData bass;
		SelectableRealAssignerControlData mid;
		SelectableRealAssignerControlData treble;
		SelectableRealAssignerControlData postGain;

		#endregion

		/// <summary>Initializes a new instance of the<see cref="BassAmpViewModel" /> class.</summary>
		public BassAmpViewModel()
		{
			// Each property is assigned inside the argument list, so its backing field is set
			// before AddChildren receives it. Children are added in argument order, from Drive
			// through PostGain. A new control needs both an argument here and an entry in
			// LoadInScope.
			this.AddChildren(this.Drive = new SelectableRealAssignerControlData(), this.Presence = new SelectableRealAssignerControlData(), this.Blend = new SelectableRealAssignerControlData(), this.Bass = new SelectableRealAssignerControlData(), this.Mid = new SelectableRealAssignerControlData(), this.Treble = new SelectableRealAssignerControlData(), this.PostGain = new SelectableRealAssignerControlData());
		}

		/// <summary>Gets the effect type.</summary>
		/// <value>The effect type.</value>
		public EffectsRackType EffectType
		{
			get
			{
				// This value is constant for the class and identifies the processor as the bass
				// amp, independent of any control state.
				return EffectsRackType.BassAmp;
			}
		}

		/// <summary>Gets the drive control.</summary>
		/// <value>The drive control.</value>
		public SelectableRealAssignerControlData Drive
		{
			// The setter is private, so the control instance is fixed after construction.
			// Replacing it would leave the registered instance and the child instance out of step.
			get => this.drive; private set => this.drive = value;
		}

		/// <summary>Gets the presence control.</summary>
		/// <value>The presence control.</value>
		public SelectableRealAssignerControlData Presence
		{
			get => this.presence; private set => this.presence = value;
		}

		/// <summary>Gets the blend control.</summary>
		/// <value>The blend control.</value>
		public SelectableRealAssignerControlData Blend
		{
			get => this.blend; private set => this.blend = value;
		}

		/// <summary>Gets the bass control.</summary>
		/// <value>The bass control.</value>
		public SelectableRealAssignerControlData Bass
		{
			get => this.bass; private set => this.bass = value;
		}

		/// <summary>Gets or sets the mid.</summary>
		/// <value>The mid.</value>
		public SelectableRealAssignerControlData Mid
		{
			get => this.mid; private set => this.mid = value;
		}

		/// <summary>Gets the treble control.</summary>
		/// <value>The treble control.</value>
		public SelectableRealAssignerControlData Treble
		{
			get => this.treble; private set => this.treble = value;
		}

		/// <summary>Gets the post gain control.</summary>
		/// <value>The post gain control.</value>
		public SelectableRealAssignerControlData PostGain
		{
			get => this.postGain; private set => this.postGain = value;
		}

		/// <summary>The LoadInScope.</summary>
		/// <param name="assignerScope">The assigner scope.</param>
		public void LoadInScope(AssignerScope assignerScope)
		{
			// The keys are the control instances and the values are fixed names, and the assigner
			// matches controls by those names, so a string cannot change without the assigner side
			// changing too. The collection initializer uses Add, so registering the same control
			// twice throws. A null control also throws, so this must not run before the
			// constructor has assigned every property.
			assignerScope.BuildAssignerControls(
				new Dictionary<IBuildsAssignerControl, string>
					{
						{ this.Drive, "Drive" },
						{ this.Presence, "Presence" },
						{ this.Blend, "Blend" },
						{ this.Bass, "Bass" },
						{ this.Mid, "Mid" },
						{ this.Treble, "Treble" },
						{ this.PostGain, "PostGain" },
					});
		}
	}

	/// <summary>Defines the <see cref="DeNoiserViewModel"/> type.</summary>
	public class DeNoiserViewModel : ContainerViewModel, ILoadsInAssignerScope
	{
		#region Fields

		/// <summary>
		/// These are built once per instance in the constructor and reused by LoadInScope. The
		/// lambdas read the properties when evaluated, not when the list is built.
		/// </summary>
		List<Expression<System.Func<IBuildsAssignerControl>>> controlExpressions;
		LedSwitchAssignerControlViewModel fastAttack;
		LedSwitchAssignerControlViewModel slowAttack;
		LedSwitchAssignerControlViewModel fastRelease;
		LedSwitchAssignerControlViewModel slowRelease;
		SelectableRealAssignerControlData threshold;
		SelectableRealAssignerControlData gain1;
		SelectableRealAssignerControlData gain2;
		SelectableRealAssignerControlData gain3;
		SelectableRealAssignerControlData gain4;
		SelectableRealAssignerControlData gain5;
		SelectableRealAssignerControlData gain6;
		LedSwitchAssignerControlViewModel rangeLow;
		LedSwitchAssignerControlViewModel rangeLowMid;
		LedSwitchAssignerControlViewModel rangeMid;
		LedSwitchAssignerControlViewModel rangeMidHigh;
		LedSwitchAssignerControlViewModel rangeHigh;
		LedSwitchAssignerControlViewModel rangeFull;

		#endregion

		/// <summary>Initializes a new instance of the<see cref="DeNoiserViewModel" /> class.</summary>
		public DeNoiserViewModel()
		{
			// The list must be built before AddChildren runs, because BuildListOfNewInstances
			// reads controlExpressions. Swapping these two lines passes a null list. Both the
			// children and the registered controls are taken from this one list, so a control
			// added to the class must also be added to BuildControlExpressions.
			this.BuildControlExpressions();
			this.AddChildren(VmHelpers.BuildListOfNewInstances(controlExpressions));
		}

		/// <summary>Gets the effect type.</summary>
		/// <value>The effect type.</value>
		public EffectsRackType EffectType
		{
			get
			{
				// This value is constant for the class and identifies the processor as the
				// de-noiser, independent of any control state.
				return EffectsRackType.DeNoiser;
			}
		}

		/// <summary>Gets or sets the fast attack.</summary>
		/// <value>The fast attack.</value>
		public LedSwitchAssignerControlViewModel FastAttack
		{
			// The setter is private and the value is set only through the constructor's expression
			// list, so the instance stays the one that was registered.
			get => this.fastAttack; private set => this.fastAttack = value;
		}

		/// <summary>Gets or sets the slow attack.</summary>
		/// <value>The slow attack.</value>
		public LedSwitchAssignerControlViewModel SlowAttack
		{
			get => this.slowAttack; private set => this.slowAttack = value;
		}

		/// <summary>Gets or sets the fast release.</summary>
		/// <value>The fast release.</value>
		public LedSwitchAssignerControlViewModel FastRelease
		{
			get => this.fastRelease; private set => this.fastRelease = value;
		}

		/// <summary>Gets or sets the slow release.</summary>
		/// <value>The slow release.</value>
		public LedSwitchAssignerControlViewModel SlowRelease
		{
			get => this.slowRelease; private set => this.slowRelease = value;
		}

		/// <summary>Gets or sets the threshold.</summary>
		/// <value>The threshold.</value>
		public SelectableRealAssignerControlData Threshold
		{
			get => this.threshold; private set => this.threshold = value;
		}

		/// <summary>Gets or sets the gain1.</summary>
		/// <value>The gain1.</value>
		public SelectableRealAssignerControlData Gain1
		{
			get => this.gain1; private set => this.gain1 = value;
		}

		/// <summary>Gets or sets the gain2.</summary>
		/// <value>The gain2.</value>
		public SelectableRealAssignerControlData Gain2
		{
			get => this.gain2; private set => this.gain2 = value;
		}

		/// <summary>Gets or sets the gain3.</summary>
		/// <value>The gain3.</value>
		public SelectableRealAssignerControlData Gain3
		{
			get => this.gain3; private set => this.gain3 = value;
		}

		/// <summary>Gets or sets the gain4.</summary>
		/// <value>The gain4.</value>
		public SelectableRealAssignerControlData Gain4
		{
			get => this.gain4; private set => this.gain4 = value;
		}

		/// <summary>Gets or sets the gain5.</summary>
		/// <value>The gain5.</value>
		public SelectableRealAssignerControlData Gain5
		{
			get => this.gain5; private set => this.gain5 = value;
		}

		/// <summary>Gets or sets the gain6.</summary>
		/// <value>The gain6.</value>
		public SelectableRealAssignerControlData Gain6
		{
			get => this.gain6; private set => this.gain6 = value;
		}

		/// <summary>Gets or sets the range low.</summary>
		/// <value>The range low.</value>
		public LedSwitchAssignerControlViewModel RangeLow
		{
			get => this.rangeLow; private set => this.rangeLow = value;
		}

		/// <summary>Gets or sets the range low mid.</summary>
		/// <value>The range low mid.</value>
		public LedSwitchAssignerControlViewModel RangeLowMid
		{
			get => this.rangeLowMid; private set => this.rangeLowMid = value;
		}

		/// <summary>Gets or sets the range mid.</summary>
		/// <value>The range mid.</value>
		public LedSwitchAssignerControlViewModel RangeMid
		{
			get => this.rangeMid; private set => this.rangeMid = value;
		}

		/// <summary>Gets or sets the range mid high.</summary>
		/// <value>The range mid high.</value>
		public LedSwitchAssignerControlViewModel RangeMidHigh
		{
			get => this.rangeMidHigh; private set => this.rangeMidHigh = value;
		}

		/// <summary>Gets or sets the range high.</summary>
		/// <value>The range high.</value>
		public LedSwitchAssignerControlViewModel RangeHigh
		{
			get => this.rangeHigh; private set => this.rangeHigh = value;
		}

		/// <summary>Gets or sets the range full.</summary>
		/// <value>The range full.</value>
		public LedSwitchAssignerControlViewModel RangeFull
		{
			get => this.rangeFull; private set => this.rangeFull = value;
		}

		void BuildControlExpressions()
		{
			// This order is not the field order: the range switches come before the gains. The
			// list feeds both AddChildren and LoadInScope, so its order is the order in which
			// children are added and controls are handed to the assigner. Moving an entry changes
			// both.
			this.controlExpressions = new List<Expression<System.Func<IBuildsAssignerControl>>>
				{ () => this.FastAttack, () => this.SlowAttack, () => this.FastRelease, () => this.SlowRelease, () => this.Threshold, () => this.RangeLow, () => this.RangeLowMid, () => this.RangeMid, () => this.RangeMidHigh, () => this.RangeHigh, () => this.RangeFull, () => this.Gain1, () => this.Gain2, () => this.Gain3, () => this.Gain4, () => this.Gain5, () => this.Gain6 };
		}

		/// <summary>The LoadInScope.</summary>
		/// <param name="assignerScope">The assigner scope.</param>
		public void LoadInScope(AssignerScope assignerScope)
		{
			// The dictionary is derived from the same expressions that produced the children, so
			// each registered control is one that was added as a child. The empty string is passed
			// through to BuildVMsAndControlsDictionary unchanged.
			assignerScope.BuildAssignerControls(this.controlExpressions.BuildVMsAndControlsDictionary(""));
		}
	}

	/// <summary>Defines the <see cref="EnhancerViewModel" /> type.</summary>
	public class EnhancerViewModel : ContainerViewModel, ILoadsInAssignerScope
	{
		#region Fields

		SelectableRealAssignerControlData inputGain;
		SelectableRealAssignerControlData lfCutOff;
		SelectableRealAssignerControlData lfDrive;
		SelectableRealAssignerControlData lfAmount;
		SelectableRealAssignerControlData hfCutOff;
		SelectableRealAssignerControlData hfDrive;
		SelectableRealAssignerControlData hfAmount;
		SelectableRealAssignerControlData outputGain;

		#endregion

		/// <summary>Initializes a new instance of the<see cref="EnhancerViewModel" /> class.</summary>
		public EnhancerViewModel()
		{
			// Each property is assigned inside the argument list, so its backing field is set
			// before AddChildren receives it. Children are added in argument order, from InputGain
			// through OutputGain. A new control must also be added to the dictionary in
			// LoadInScope.
			this.AddChildren(this.InputGain = new SelectableRealAssignerControlData(), this.LfCutOff = new SelectableRealAssignerControlData(), this.LfDrive = new SelectableRealAssignerControlData(), this.LfAmount = new SelectableRealAssignerControlData(), this.HfCutOff = new SelectableRealAssignerControlData(), this.HfDrive = new SelectableRealAssignerControlData(), this.HfAmount = new SelectableRealAssignerControlData(), this.OutputGain = new SelectableRealAssignerControlData());
		}

		/// <summary>Gets the effect type.</summary>
		/// <value>The effect type.</value>
		public EffectsRackType EffectType
		{
			get
			{
				// This value is constant for the class and identifies the processor as the
				// enhancer, independent of any control state.
				return EffectsRackType.Enhancer;
			}
		}

		/// <summary>Gets or sets the input gain control.</summary>
		/// <value>The input gain control.</value>
		public SelectableRealAssignerControlData InputGain
		{
			// The setter is private, so the instance that is registered as "Input" is the same one
			// that was added as a child.
			get => this.inputGain; private set => this.inputGain = value;
		}

		/// <summary>Gets or sets the lf cut off control.</summary>
		/// <value>The lf cut off control.</value>
		public SelectableRealAssignerControlData LfCutOff
		{
			get => this.lfCutOff; private set => this.lfCutOff = value;
		}

		/// <summary>Gets or sets the lf drive control.</summary>
		/// <value>The lf drive control.</value>
		public SelectableRealAssignerControlData LfDrive
		{
			get => this.lfDrive; private set => this.lfDrive = value;
		}

		/// <summary>Gets or sets the lf amount control.</summary>
		/// <value>The lf amount control.</value>
		public SelectableRealAssignerControlData LfAmount
		{
			get => this.lfAmount; private set => this.lfAmount = value;
		}

		/// <summary>Gets or sets the hf cut off control.</summary>
		/// <value>The hf cut off control.</value>
		public SelectableRealAssignerControlData HfCutOff
		{
			get => this.hfCutOff; private set => this.hfCutOff = value;
		}

		/// <summary>Gets or sets the hf drive control.</summary>
		/// <value>The hf drive control.</value>
		public SelectableRealAssignerControlData HfDrive
		{
			get => this.hfDrive; private set => this.hfDrive = value;
		}

		/// <summary>Gets or sets the hf amount control.</summary>
		/// <value>The hf amount control.</value>
		public SelectableRealAssignerControlData HfAmount
		{
			get => this.hfAmount; private set => this.hfAmount = value;
		}

		/// <summary>Gets or sets the output gain control.</summary>
		/// <value>The output gain control.</value>
		public SelectableRealAssignerControlData OutputGain
		{
			get => this.outputGain; private set => this.outputGain = value;
		}

		/// <summary>The LoadInScope.</summary>
		/// <param name="assignerScope">The assigner scope.</param>
		public void LoadInScope(AssignerScope assignerScope)
		{
			// Two registered names differ from their properties: InputGain is registered as
			// "Input" and OutputGain as "Output". If these properties are renamed, these strings
			// must stay as they are. The other six strings match their property names, but only by
			// choice, so each string has to be checked on its own.
			assignerScope.BuildAssignerControls(
				new Dictionary<IBuildsAssignerControl, string>
					{
						{ this.InputGain, "Input" },
						{ this.LfCutOff, "LfCutOff" },
						{ this.LfDrive, "LfDrive" },
						{ this.LfAmount, "LfAmount" },
						{ this.HfCutOff, "HfCutOff" },
						{ this.HfDrive, "HfDrive" },
						{ this.HfAmount, "HfAmount" },
						{ this.OutputGain, "Output" },
					});
		}
	}
}
