/*
 * Holds a pair of Input and Output Address values, and compares two instances by whether both
 * values match.
 */
using PRIRORA.SolraLor;
using System;


namespace RehearseMode {
	internal sealed class AspectAttributeConditionInfo : IEquatable<AspectAttributeConditionInfo> {
		private Address input;
		private Address output;
        public AspectAttributeConditionInfo() {
		}
		public Address Input {
			get {
				return input;
			}
			set {
				input = value;
			}
		}
		public Address Output {
			get {
				return output;
			}
			set {
				output = value;
			}
		}
		public bool Equals(AspectAttributeConditionInfo other) {
			if (other is null) {
				return false;
			}
			return Input == other.Input && Output == other.Output;
		}
		public override bool Equals(object obj) {
			// A non-matching type casts to null here, so the typed Equals returns false for it.
			return Equals(obj as AspectAttributeConditionInfo);
		}
		public override int GetHashCode() {
			// Multiplication binds before XOR, so the order matters: hashes 1 and 2 give 397^2 =
			// 399, while 2 and 1 give 794^1 = 795.
			return Input.GetHashCode() * 397 ^ Output.GetHashCode();
		}
	}
}
