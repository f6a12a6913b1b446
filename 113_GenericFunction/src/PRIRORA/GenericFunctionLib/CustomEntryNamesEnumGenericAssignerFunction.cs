/*
 * Extends the enum assigner with an optional map from enum values to display names, which is
 * passed on to consumers through the prepare data. The map is set at construction or through
 * SetCustomEntryNames. Each CollatePrepareData call pushes the current map into a
 * CustomEntryNamesEnumPrepareEventArgs before the enum base adds the valid entries.
 */
using System.Collections.Generic;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace PRIRORA.GenericFunctionLib {
	public class CustomEntryNamesEnumGenericAssignerFunction<TEnum> : EnumGenericAssignerFunction<TEnum> where TEnum : struct, System.Enum {

		#region Fields

		/// <summary>
		/// May be null, which is the constructor default; it is handed to the prepare data as it
		/// is.
		/// </summary>
		private Dictionary<TEnum, string> customEntryNames; // dictionary of custom entry names (if not null)

		#endregion

		#region Construction/Destruction

		public CustomEntryNamesEnumGenericAssignerFunction(FunctionId functionId, string[] legends, EnumGenericFunction<TEnum> genFunc, DisplayAs displayAs = DisplayAs.DisplayAsEnum, Dictionary<TEnum, string> customEntryNames = null) : base(functionId, legends, genFunc, displayAs) {
			this.customEntryNames = customEntryNames;
		}

		public CustomEntryNamesEnumGenericAssignerFunction(string name, AssignerRegularity regularity, int regular, int index, string[] legends, EnumGenericFunction<TEnum> genFunc, DisplayAs displayAs = DisplayAs.DisplayAsEnum, Dictionary<TEnum, string> customEntryNames = null) : this(new FunctionId(name, regularity, regular, index), legends, genFunc, displayAs, customEntryNames) {
		}

		#endregion

		#region Serialization

		#endregion

		#region Public Methods

		public void SetCustomEntryNames(Dictionary<TEnum, string> customEntryNames) {
			// Assigned before PrepareAgain, so any collation started from there reads the new map.
			this.customEntryNames = customEntryNames;
			this.PrepareAgain();
		}

		#endregion

		/// <summary>
		/// Creates the derived prepare args before calling the base, so the base finds PrepareData
		/// already set and keeps this type rather than creating a plain EnumPrepareEventArgs.
		/// </summary>
		protected override void CollatePrepareData() {
			if (PrepareData == null) {
				PrepareData = new CustomEntryNamesEnumPrepareEventArgs<TEnum>();
			}
			(PrepareData as CustomEntryNamesEnumPrepareEventArgs<TEnum>).SetCustomEntryNames(this.customEntryNames);
			base.CollatePrepareData();
		}

	}

}
