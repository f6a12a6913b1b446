/*
 * A read-only assigner function that holds a list of integers. It starts with a shared empty list,
 * ignores all input, and sends a newly built list to displays each time FormatClientAndClearServer
 * is called.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using PRIRORA.NetworkTypes;
using PRIRORA.AssignerLib;
using ValueEventArgs = PRIRORA.NetworkTypes.ValueEventArgs;
using DisplayUnits = PRIRORA.NetworkTypes.DisplayUnits;

namespace PRIRORA.IODevice.GenericControl {
	internal class AssemblySetGroupAttribute : AssignerFunction {
		private static readonly IntListValueEventArgs EmptyValue = new IntListValueEventArgs(new List<int>());

		/// <summary>
		/// The id is named after the regularity, but it is always registered under Remote with both
		/// indices set to zero.
		/// </summary>
		private static FunctionId CreateFunctionId(AssignerRegularity regularity) {
			return new FunctionId(regularity.ToString(), AssignerRegularity.Remote, 0, 0);
		}

		public AssemblySetGroupAttribute(AssignerRegularity regularity)
			: base(CreateFunctionId(regularity)
				  , DisplayAs.Double, EmptyValue, InputValidity.ReadOnly, OutputValidity.ReadOnly, DisplayUnits.Hz, LedColourType.Undefined, true) { }

		public void FormatClientAndClearServer(IEnumerable<int> values) {
			// ToList copies the sequence, so later changes to the caller's collection are not seen
			// by displays.
			SendToDisplays(new IntListValueEventArgs(values.ToList()));
		}

		protected override void Input(ValueEventArgs e) { }
	}
}
