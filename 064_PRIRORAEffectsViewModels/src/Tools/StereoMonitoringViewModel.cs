/*
 * Holds nine LED switch controls, one per property, and reports its rack type as StereoMonitoring.
 * The constructor creates the switches and adds them as children. LoadInScope passes all nine to
 * the assigner scope, keyed by instance, each paired with a name that matches its property name.
 */
using System.Collections.Generic;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.NetworkTypes;

namespace PRIRORA.Effects.ViewModels.Tools
{
	public class StereoMonitoringViewModel : ContainerViewModel, ILoadsInAssignerScope
	{

		public StereoMonitoringViewModel()
		{
			// Each assignment inside the array both sets a property and supplies that same
			// instance as a child, so the exposed switch and the registered child never differ.
			AddChildren(new UIFramework.ViewModel[]
			{
				InvertLeft = new LedSwitchAssignerControlViewModel(),
				MonoState = new LedSwitchAssignerControlViewModel(),
				MonoFromLeft = new LedSwitchAssignerControlViewModel(),
				MonoFromRight = new LedSwitchAssignerControlViewModel(),
				MonoFromLeftAndRight = new LedSwitchAssignerControlViewModel(),
				MonoToLeft = new LedSwitchAssignerControlViewModel(),
				MonoToRight = new LedSwitchAssignerControlViewModel(),
				MonoToLeftAndRight = new LedSwitchAssignerControlViewModel(),
				LeftRightReverse = new LedSwitchAssignerControlViewModel()
			});
		}

		/// <summary>
		/// Returns the same enum value on every read; no field backs it.
		/// </summary>
		public EffectsRackType EffectType => EffectsRackType.StereoMonitoring;

		private LedSwitchAssignerControlViewModel invertLeft;
		public LedSwitchAssignerControlViewModel InvertLeft
		{
			get { return invertLeft; }
			private set { invertLeft = value; }
		}

		private LedSwitchAssignerControlViewModel monoState;
		public LedSwitchAssignerControlViewModel MonoState
		{
			get { return monoState; }
			private set { monoState = value; }
		}

		private LedSwitchAssignerControlViewModel monoFromLeft;
		public LedSwitchAssignerControlViewModel MonoFromLeft
		{
			get { return monoFromLeft; }
			private set { monoFromLeft = value; }
		}

		private LedSwitchAssignerControlViewModel monoFromRight;
		public LedSwitchAssignerControlViewModel MonoFromRight
		{
			get { return monoFromRight; }
			private set { monoFromRight = value; }
		}

		private LedSwitchAssignerControlViewModel monoFromLeftAndRight;
		public LedSwitchAssignerControlViewModel MonoFromLeftAndRight
		{
			get { return monoFromLeftAndRight; }
			private set { monoFromLeftAndRight = value; }
		}

		private LedSwitchAssignerControlViewModel monoToLeft;
		public LedSwitchAssignerControlViewModel MonoToLeft
		{
			get { return monoToLeft; }
			private set { monoToLeft = value; }
		}

		private LedSwitchAssignerControlViewModel monoToRight;
		public LedSwitchAssignerControlViewModel MonoToRight
		{
			get { return monoToRight; }
			private set { monoToRight = value; }
		}

		private LedSwitchAssignerControlViewModel monoToLeftAndRight;
		public LedSwitchAssignerControlViewModel MonoToLeftAndRight
		{
			get { return monoToLeftAndRight; }
			private set { monoToLeftAndRight = value; }
		}

		private LedSwitchAssignerControlViewModel leftRightReverse;
		public LedSwitchAssignerControlViewModel LeftRightReverse
		{
			get { return leftRightReverse; }
			private set { leftRightReverse = value; }
		}

		/// <summary>
		/// Unlike the stereo ident generator, this method does not load scoped children first; it
		/// only registers the nine switches. Each key is a distinct instance, so the initializer's
		/// Add calls succeed, and reusing an instance would throw ArgumentException. The names
		/// match the property names exactly; for example, LeftRightReverse maps to
		/// "LeftRightReverse".
		/// </summary>
		public void LoadInScope(AssignerScope assignerScope)
		{
			assignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
			{
				{ InvertLeft, "InvertLeft" },
				{ MonoState, "MonoState" },
				{ MonoFromLeft, "MonoFromLeft" },
				{ MonoFromRight, "MonoFromRight" },
				{ MonoFromLeftAndRight, "MonoFromLeftAndRight" },
				{ MonoToLeft, "MonoToLeft" },
				{ MonoToRight, "MonoToRight" },
				{ MonoToLeftAndRight, "MonoToLeftAndRight" },
				{ LeftRightReverse, "LeftRightReverse" }
			});
		}
	}
}
