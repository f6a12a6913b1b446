/*
 * Builds the small-screen phase scope view model. The constructor creates each meter, input and
 * assigner control as a child and keeps it in a read-only property. LoadInScope later hands all of
 * them to the assigner scope under string names so each can build its assigner control.
 */
using System.Collections.Generic;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Enums.Displays;
using PRIRORA.TalbeVik.Laws;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.MeterSlotsLib;
using PRIRORA.ViewModel;

namespace PRIRORA.Effects.ViewModels.Tools.PhaseScope
{
	public class PhaseScopeBasicSmallScreenVm : ContainerViewModel, ILoadsInAssignerScope
	{
		public PhaseScopeBasicSmallScreenVm()
		{
			// Each child is assigned to its property inside the argument list, so the property and
			// the child collection hold the same instance.
			AddChildren(
                ReferenceMarker = new RealAssignerControlViewModel(),
				PhaseScopeMeter = new PhaseScopeMeterViewModel(),
				AttackVm = new RealAssignerControlViewModel(),
                ReleaseVm = new RealAssignerControlViewModel(),
				ReferenceVm = new RealAssignerControlViewModel(),
				MeterTypeVm = new InputViewModel(),
				PeakHoldTimeVm = new InputViewModel(),
				ReferenceBar = new RealAssignerControlViewModel(),
				ReferenceDisplay = new LabelDisplayViewModel(),
				PeakHoldDisplay = new EnumAssignerControlViewModel<PhaseScopePeakHoldTime>(),
				MeterTypeDisplay = new EnumAssignerControlViewModel<PhaseScopeMeterType>(),
				LeqIntegrationDisplay = new EnumAssignerControlViewModel<PhaseScopeLeqIntegration>(),
				LeqMeter = new MeterViewModel(),
				CorrelationMeter = new MeterViewModel());

			// Only the reference marker is given a preferred law here: a meter scale law for the
			// phase scope signal display type, with bounds 0 and 10.
			ReferenceMarker.SetPreferredLaw(new MeterScaleLaw(MeterDisplayType.PhaseScopeSignal, 0, 10));
		}

		/// <summary>
		/// Only the constructor sets these properties, so the references never change afterwards
		/// and LoadInScope always sees non-null controls.
		/// </summary>
		public RealAssignerControlViewModel ReferenceMarker { get; private set; }
		public PhaseScopeMeterViewModel PhaseScopeMeter {get; private set;}
		public RealAssignerControlViewModel AttackVm {get; private set;}
        public RealAssignerControlViewModel ReleaseVm { get; private set; }
		public RealAssignerControlViewModel ReferenceVm { get; private set; }
        public InputViewModel MeterTypeVm { get; private set; }
		public InputViewModel PeakHoldTimeVm {get; private set;}
		public RealAssignerControlViewModel ReferenceBar {get; private set;}
		public LabelDisplayViewModel ReferenceDisplay {get; private set;}
		public EnumAssignerControlViewModel<PhaseScopePeakHoldTime> PeakHoldDisplay {get; private set;}
		public EnumAssignerControlViewModel<PhaseScopeMeterType> MeterTypeDisplay {get; private set;}
		public EnumAssignerControlViewModel<PhaseScopeLeqIntegration> LeqIntegrationDisplay { get; private set; }
		public MeterViewModel LeqMeter {get; private set;}
		public MeterViewModel CorrelationMeter { get; private set; }

		/// <summary>
		/// Registers every child with the scope in one call. Each dictionary key is a view model
		/// instance and its value is the name the scope builds it under.
		/// </summary>
		public void LoadInScope(AssignerScope assignerScope)
		{
			// Several names differ from the property names; for example, PeakHoldDisplay is built
			// as "PeakHoldTimeInput" and PhaseScopeMeter as "SignalMeter", so renaming a property
			// leaves its control name unchanged. Adding the same instance twice would throw
			// ArgumentException.
			assignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
			                                    	{
			                                    		{ReferenceMarker, "ReferenceMarker"},
			                                    		{ReferenceBar, "ReferenceBar"},
			                                    		{ReferenceDisplay, "ReferenceDisplay"},
			                                    		{PeakHoldDisplay, "PeakHoldTimeInput"},
			                                    		{MeterTypeDisplay, "MeterTypeInput"},
			                                    		{LeqMeter, "LeqMeter"},
			                                    		{LeqIntegrationDisplay, "LeqIntegrationInput"},
			                                    		{CorrelationMeter, "CorrelationMeter"},
			                                    		{PhaseScopeMeter, "SignalMeter"},
			                                    		{AttackVm, "SignalMeterAttack"},
			                                    		{ReleaseVm, "SignalMeterRelease"},
			                                    		{ReferenceVm, "SignalMeterReference"},
			                                    		{MeterTypeVm, "SignalMeterType"},
			                                    		{PeakHoldTimeVm, "SignalMeterPeakHoldTime"}
			                                    	});
		} 
	}
}
