/*
 * Defines two knob-assignable parameters, a real-valued gain and an integer source selector, that
 * share a GroupResolver. Each constructor binds an assigner knob, showfile storage of the
 * Monitoring type and no grouping to the instance, and each UpdateHardware override forwards to
 * one resolver method.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer {
	class QueueEventArgs : RealGenericFunction {
		private readonly GroupResolver monitor;

		public QueueEventArgs(string name, AssignerRegularity regularity, int index, int subIndex, GroupResolver monitor) : base(defaultLevel, -10000.0, 0.0, -85.0)
		{
				this.monitor = monitor;
				this.SetFunctions(new KnobGenericAssignerFunction(name, regularity, index, subIndex, DisplayAs.DisplayAsGain, labels, this), new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.Monitoring), new NoGenericGrouping(this));
		}

		/// <summary>
		/// Static initializers run before any instance is built, so the base call can use this
		/// default even though it is declared below the constructor.
		/// </summary>
		private static readonly RealValueEventArgs defaultLevel = new RealValueEventArgs(0.0);
		private static readonly string[] labels = {"Mon", "Mon Level"};

		protected override void UpdateHardware()
		{
			this.monitor.ChangeReference();
		}
	}
	class ReferenceResolver : IntRealGenericFunction {
		private readonly GroupResolver monitor;
		private const int defaultSourceNumber = 1;

		/// <summary>
		/// The base call reads two members of monitor, so a null monitor throws here, before the
		/// field is assigned.
		/// </summary>
		public ReferenceResolver(string name, AssignerRegularity regularity, int index, int subIndex, GroupResolver monitor) : base(defaultSource, monitor.LoadSolution, monitor.ClearView)
		{
				this.monitor = monitor;
				this.SetFunctions(new KnobGenericAssignerFunction(name, regularity, index, subIndex, DisplayAs.DisplayAsInt, labels, this), new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.Monitoring), new NoGenericGrouping(this));
		}

		/// <summary>
		/// The default source is the constant 1, as a real value.
		/// </summary>
		private static readonly RealValueEventArgs defaultSource = new RealValueEventArgs(defaultSourceNumber);
		private static readonly string[] labels = {"Src", "Source"};

		protected override void UpdateHardware()
		{
			// Unlike the gain parameter, this calls CleanWindow instead of ChangeReference.
			this.monitor.CleanWindow();
		}
	}
}
