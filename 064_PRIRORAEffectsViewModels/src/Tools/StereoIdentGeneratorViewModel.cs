/*
 * Groups five LED switch controls and ties each one to an assigner name when the view model is
 * loaded into a scope. The constructor creates the switches and adds them as children. LoadInScope
 * first loads any scoped children, then passes all five switches with their names to the scope in
 * one dictionary.
 */
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using System.Collections.Generic;
using PRIRORA.NetworkTypes;

namespace PRIRORA.Effects.ViewModels.Tools
{
	public class StereoIdentGeneratorViewModel : ContainerViewModel, ILoadsInAssignerScope
	{
		public StereoIdentGeneratorViewModel()
		{
			// Each assignment inside the array initializer stores the new switch in its property
			// and also yields that same instance as a child, so the property and the child are
			// always one object.
			AddChildren(new UIFramework.ViewModel[]
			{
				Glits = new LedSwitchAssignerControlViewModel(),
				Ebu = new LedSwitchAssignerControlViewModel(),
				MeasuringSignal = new LedSwitchAssignerControlViewModel(),
				PermittedMaxSignal = new LedSwitchAssignerControlViewModel(),
				Generate = new LedSwitchAssignerControlViewModel()
			});
		}

		private LedSwitchAssignerControlViewModel glits;
		public LedSwitchAssignerControlViewModel Glits
		{
			get { return glits; }
			private set { glits = value; }
		}

		private LedSwitchAssignerControlViewModel ebu;
		public LedSwitchAssignerControlViewModel Ebu
		{
			get { return ebu; }
			private set { ebu = value; }
		}

		private LedSwitchAssignerControlViewModel measuringSignal;
		public LedSwitchAssignerControlViewModel MeasuringSignal
		{
			get { return measuringSignal; }
			private set { measuringSignal = value; }
		}

		private LedSwitchAssignerControlViewModel permittedMaxSignal;
		public LedSwitchAssignerControlViewModel PermittedMaxSignal
		{
			get { return permittedMaxSignal; }
			private set { permittedMaxSignal = value; }
		}

		private LedSwitchAssignerControlViewModel generate;
		public LedSwitchAssignerControlViewModel Generate
		{
			get { return generate; }
			private set { generate = value; }
		}

		/// <summary>
		/// Virtual, so a derived view model can extend the loading. The dictionary is keyed by the
		/// switch instances; its initializer calls Add, so passing the same instance twice would
		/// throw ArgumentException.
		/// </summary>
		public virtual void LoadInScope(AssignerScope assignerScope)
		{
			this.LoadAllScopedChildren(assignerScope);
			
			assignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
			{
				{Glits, "IdentType.GLITS"},
				{Ebu, "IdentType.EBU"},
				{MeasuringSignal, "GainOption.MS"},
				{PermittedMaxSignal, "GainOption.PMS"},
				{Generate, "Generate"}
			});
		}
	}
}
