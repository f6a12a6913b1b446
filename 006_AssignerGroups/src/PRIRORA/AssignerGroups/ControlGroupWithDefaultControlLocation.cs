/*
 * Defines a control group that gives the controls it adds a fixed default location, chosen at
 * construction.
 */
namespace PRIRORA.AssignerGroups
{
	using NetworkTypes;

	public class ControlGroupWithDefaultControlLocation : ControlGroup {
		readonly AssignerControlLocation defaultLocationPassedToConstructor;

		public ControlGroupWithDefaultControlLocation(ControlGroupId controlGroupId, AssignerControlLocation defaultLocation) : base(controlGroupId) {
			this.defaultLocationPassedToConstructor = defaultLocation;
		}

		/// <summary>
		/// Builds the group id from its parts and forwards it to the other constructor.
		/// </summary>
		public ControlGroupWithDefaultControlLocation(string name, AssignerRegularity regularity, int regular, int index, AssignerControlLocation defaultLocation) : this(new ControlGroupId(name, regularity, regular, index), defaultLocation) { }

		/// <summary>
		/// For any location other than Here, returns a NetworkControlId carrying that location. For
		/// Here, it falls back to the base class default.
		/// </summary>
		protected override ControlId GetDefaultControlIdToAdd(string controlName, AssignerRegularity regularity, int regular, int index) {
			return (defaultLocationPassedToConstructor != AssignerControlLocation.Here) ? (ControlId)(new AssignerLib.NetworkControlId(controlName, regularity, regular, index, defaultLocationPassedToConstructor)) : base.GetDefaultControlIdToAdd(controlName, regularity, regular, index);
		}
	}
}
