/*
 * Carries the regularity, regular value and index of a function group id without a name, and turns
 * them back into a FunctionGroupId for any given name. Equality needs the same runtime type and
 * all three parts equal.
 */
using System;
using System.Globalization;
using PRIRORA.NetworkTypes;

namespace PRIRORA.AssignerGroups {
	public class FunctionGroupSpecifier : IConvertsToFunctionGroupId {
		private readonly AssignerRegularity regularity;

		private readonly int regular;

		private readonly int index;

		public AssignerRegularity Regularity => regularity;

		public int Regular => regular;

		public int Index => index;

		public FunctionGroupSpecifier( AssignerRegularity regularity, int regular, int index ) {
			this.regularity = regularity;
			this.regular = regular;
			this.index = index;
		}

		public FunctionGroupId ToFunctionGroupId(string functionGroupName) {
			return new FunctionGroupId( functionGroupName, Regularity, Regular, Index );
		}

		/// <summary>
		/// Same as above, but the given groupIndex replaces the stored index.
		/// </summary>
		public FunctionGroupId ToFunctionGroupId(string functionGroupName, int groupIndex) {
			return new FunctionGroupId( functionGroupName, Regularity, Regular, groupIndex );
		}

		public bool Equals( FunctionGroupSpecifier other ) {
			if( other == null ) {
				return false;
			}
			if( this == other ) {
				return true;
			}
			// Requiring the exact runtime type keeps a subclass instance from equaling a base
			// instance.
			return other.GetType() == GetType() && Regularity == other.Regularity && Regular == other.Regular && Index == other.Index;
		}

		public override bool Equals( object obj ) {
			return Equals( obj as FunctionGroupSpecifier );
		}

		public override int GetHashCode() {
			// XOR of the three parts; equal specifiers hash equally, though values can cancel, for
			// example regular 3 and index 3 contribute nothing.
			return Convert.ToInt32( Regularity, CultureInfo.InvariantCulture ) ^ Regular ^ Index;
		}
	}
}
