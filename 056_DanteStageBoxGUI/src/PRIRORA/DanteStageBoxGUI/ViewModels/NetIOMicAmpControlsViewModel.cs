/*
 * Holds the microphone amplifier controls of a network IO channel and registers them with an
 * assigner scope under string names. The constructor creates every control and passes each one to
 * AddChildren. LoadInScope must then be called with a scope to build the controls, with the
 * ownership, gain compensation and wireless groups each built in a scope of their own from Extend.
 * The two clip flags are shared through ClearSignalClips, which switches off whichever of them is
 * lit.
 */
using System.Collections.Generic;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.TempestDante.JalveVik.Ownership;
using PRIRORA.TempestDante.IODevice.ViewModels.Interfaces;

namespace PRIRORA.DanteStageBoxGUI.ViewModels
{
	public class NetIOMicAmpControlsViewModel : ContainerViewModel, ILoadsInAssignerScope, IHasCompensationSignalClipFlags
	{
		/// <summary>
		/// Set once in the constructor through private setters; every control is created there, so
		/// none is null once construction ends.
		/// </summary>
		private LedSwitchAssignerControlViewModel _mute;
		private LedSwitchAssignerControlViewModel _mic;
		private LedSwitchAssignerControlViewModel _limiter;
		private LedAssignerControlViewModel _limiterActive;
		private LedSwitchAssignerControlViewModel _audition;
		private LedSwitchAssignerControlViewModel _lock;

		private LabelDisplayViewModel _ownershipName;

		private EnumAssignerControlViewModel<OwnershipState> _localOwnershipState;
		private LedSwitchAssignerControlViewModel _localOwnershipAction;
		private OwnershipActionLabelViewModel _localOwnershipActionLabel;

		/// <summary>
		/// Readonly because they are assigned directly inside the constructor's AddChildren call
		/// and are exposed only through getters.
		/// </summary>
		private readonly RealAsIntAssignerControlViewModel _wirelessRfStatus;
		private readonly RealAsIntAssignerControlViewModel _wirelessBatteryStatus;

		private LedSwitchAssignerControlViewModel _gainCompRecalibrate;
		private LedSwitchAssignerControlViewModel _uncompensatedSignalClipFlag;
		private LedSwitchAssignerControlViewModel _compensatedSignalClipFlag;
		private LedSwitchAssignerControlViewModel _gainCompOffsetIncrement;
		private LedSwitchAssignerControlViewModel _gainCompOffsetDecrement;
		private ValueDisplayStringViewModel _gainCompensationPointLabel;
		private LabelDisplayViewModel _gainCompensatingTrim;
		private RealAssignerControlViewModel _gainCompensationPoint;
		private LedAssignerControlViewModel _gainCompensatingTrimLedStatus;


		public NetIOMicAmpControlsViewModel()
		{
			// Arguments are evaluated left to right, so LocalOwnershipState is assigned before it
			// is passed to the OwnershipActionLabelViewModel constructor; placing the label above
			// the state in this list would pass it null.
			AddChildren(
				Mute = new LedSwitchAssignerControlViewModel(),
				Mic = new LedSwitchAssignerControlViewModel(),
				Limiter = new LedSwitchAssignerControlViewModel(),
				LimiterActive = new LedAssignerControlViewModel(),
				Audition = new LedSwitchAssignerControlViewModel(),
				Lock = new LedSwitchAssignerControlViewModel(),

				OwnershipName = new LabelDisplayViewModel(),
				LocalOwnershipAction = new LedSwitchAssignerControlViewModel(),
				LocalOwnershipState = new EnumAssignerControlViewModel<OwnershipState>(),
				LocalOwnershipActionLabel = new OwnershipActionLabelViewModel(LocalOwnershipState),

				GainCompRecalibrate = new LedSwitchAssignerControlViewModel(),
				UncompensatedSignalClipFlag = new LedSwitchAssignerControlViewModel(),
				CompensatedSignalClipFlag = new LedSwitchAssignerControlViewModel(),
				GainCompOffsetIncrement = new LedSwitchAssignerControlViewModel(),
				GainCompOffsetDecrement = new LedSwitchAssignerControlViewModel(),
				GainCompensationPointLabel = new ValueDisplayStringViewModel(),
				GainCompensatingTrim = new LabelDisplayViewModel(),
				GainCompensationPoint = new RealAssignerControlViewModel(),
				GainCompensatingTrimLedStatus = new LedAssignerControlViewModel(),

				_wirelessRfStatus = new RealAsIntAssignerControlViewModel(),
				_wirelessBatteryStatus = new RealAsIntAssignerControlViewModel());
		}

		public LedSwitchAssignerControlViewModel Mute
		{
			get { return _mute; }
			private set { _mute = value; }
		}

		public LedSwitchAssignerControlViewModel Mic
		{
			get { return _mic; }
			private set { _mic = value; }
		}

		public LedSwitchAssignerControlViewModel Limiter
		{
			get { return _limiter; }
			private set { _limiter = value; }
		}

		public LedAssignerControlViewModel LimiterActive
		{
			get { return _limiterActive; }
			private set { _limiterActive = value; }
		}

		public LedSwitchAssignerControlViewModel Audition
		{
			get { return _audition; }
			private set { _audition = value; }
		}

		public LedSwitchAssignerControlViewModel Lock
		{
			get { return _lock; }
			private set { _lock = value; }
		}

		public LabelDisplayViewModel OwnershipName
		{
			get { return _ownershipName; }
			private set { _ownershipName = value; }
		}

		public LedSwitchAssignerControlViewModel LocalOwnershipAction
		{
			get { return _localOwnershipAction; }
			private set { _localOwnershipAction = value; }
		}

		/// <summary>
		/// The same instance is passed to LocalOwnershipActionLabel at construction; it is
		/// registered as LocalState under the Ownership scope.
		/// </summary>
		public EnumAssignerControlViewModel<OwnershipState> LocalOwnershipState
		{
			get { return _localOwnershipState; }
			private set { _localOwnershipState = value; }
		}

		public OwnershipActionLabelViewModel LocalOwnershipActionLabel
		{
			get { return _localOwnershipActionLabel; }
			private set { _localOwnershipActionLabel = value; }
		}

		public LedSwitchAssignerControlViewModel GainCompRecalibrate
		{
			get { return _gainCompRecalibrate; }
			private set { _gainCompRecalibrate = value; }
		}

		/// <summary>
		/// One of the two flags that ClearSignalClips turns off; it is registered as
		/// UncompensatedClip under the GainComp scope.
		/// </summary>
		public LedSwitchAssignerControlViewModel UncompensatedSignalClipFlag
		{
			get { return _uncompensatedSignalClipFlag; }
			private set { _uncompensatedSignalClipFlag = value; }
		}

		public LedSwitchAssignerControlViewModel CompensatedSignalClipFlag
		{
			get { return _compensatedSignalClipFlag; }
			private set { _compensatedSignalClipFlag = value; }
		}

		public LedSwitchAssignerControlViewModel GainCompOffsetIncrement
		{
			get { return _gainCompOffsetIncrement; }
			private set { _gainCompOffsetIncrement = value; }
		}

		public LedSwitchAssignerControlViewModel GainCompOffsetDecrement
		{
			get { return _gainCompOffsetDecrement; }
			private set { _gainCompOffsetDecrement = value; }
		}

		public ValueDisplayStringViewModel GainCompensationPointLabel
		{
			get { return _gainCompensationPointLabel; }
			private set { _gainCompensationPointLabel = value; }
		}

		public LabelDisplayViewModel GainCompensatingTrim
		{
			get { return _gainCompensatingTrim; }
			private set { _gainCompensatingTrim = value; }
		}

		public LedAssignerControlViewModel GainCompensatingTrimLedStatus
		{
			get { return _gainCompensatingTrimLedStatus; }
			private set { _gainCompensatingTrimLedStatus = value; }
		}

		/// <summary>
		/// Registered under the name GainCompensationPoint, while GainCompensationPointLabel is
		/// registered as CompensationPoint, so the value and its label are built under different
		/// names.
		/// </summary>
		public RealAssignerControlViewModel GainCompensationPoint
		{
			get { return _gainCompensationPoint; }
			private set { _gainCompensationPoint = value; }
		}

		/// <summary>
		/// Getter only, so the instance is the one fixed by the readonly field at construction.
		/// </summary>
		public RealAsIntAssignerControlViewModel WirelessRfStatus
		{
			get { return _wirelessRfStatus; }
		}

		public RealAsIntAssignerControlViewModel WirelessBatteryStatus
		{
			get { return _wirelessBatteryStatus; }
		}

		/// <summary>
		/// Each dictionary maps a control to the name it is built under. Because the controls are
		/// the keys, listing the same control twice in one map throws when the initializer adds it.
		/// The six top-level controls use the given scope directly, and the other groups use scopes
		/// made by Extend with a prefix.
		/// </summary>
		public void LoadInScope(AssignerScope assignerScope)
		{
			assignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
			{
				{ Mute, "Mute" },
				{ Mic, "Mic" },
				{ Limiter, "Limiter" },
				{ LimiterActive, "LimiterActive" },
				{ Audition, "Audition" },
				{ Lock, "Lock" }
			});

			// The extended scope lives only for this using block and is disposed before the next
			// prefix is applied, so each group is built in a scope of its own.
			using (AssignerScope scope = assignerScope.Extend("Ownership."))
			{
				scope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
				{
					{ OwnershipName, "Name" },
					{ LocalOwnershipAction, "LocalAction" },
					{ LocalOwnershipState, "LocalState" }
				});
			}

			using (AssignerScope scope = assignerScope.Extend("GainComp."))
			{
				scope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
				{
					{ GainCompRecalibrate, "Recalibrate" },
					{ UncompensatedSignalClipFlag, "UncompensatedClip" },
					{ CompensatedSignalClipFlag, "CompensatedClip" },
					{ GainCompOffsetIncrement, "OffsetIncrement" },
					{ GainCompOffsetDecrement, "OffsetDecrement" },
					{ GainCompensationPointLabel, "CompensationPoint" },
					{ GainCompensatingTrim, "CompensatingTrim" },
					{ GainCompensationPoint, "GainCompensationPoint" },
					{ GainCompensatingTrimLedStatus, "TrimLedStatus" }
				});
			}

			// The wireless status values are read through their getters, which return the readonly
			// fields set in the constructor.
			using (AssignerScope scope = assignerScope.Extend("Wireless."))
			{
				scope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
				{
					{ WirelessRfStatus, "RfStatus" },
					{ WirelessBatteryStatus, "BatteryStatus" }
				});
			}
		}

		/// <summary>
		/// Checks each flag's LED state first, so SendOff is called only for a flag that is on, and
		/// nothing is sent when both are off. For example, with the uncompensated flag on and the
		/// compensated flag off, exactly one SendOff goes to the uncompensated flag.
		/// </summary>
		public void ClearSignalClips()
		{
			if (UncompensatedSignalClipFlag.BoolLedState)
			{
				UncompensatedSignalClipFlag.SendOff();
			}
			if (CompensatedSignalClipFlag.BoolLedState)
			{
				CompensatedSignalClipFlag.SendOff();
			}
		}
	}
}
