using System;
using System.Globalization;
using System.Linq;


namespace PRIRORA.TalbeVik {
	///<summary>Holds a value of type T and gives it back only as that exact type.</summary>
	internal class TypedValue<T> : ITypedValue {
		private readonly T value;

		///<summary>Initializes the TypedValue object with the specified value.</summary>
		public TypedValue (T value) {
			this.value = value;
		}

		///<summary>Returns the held value as TValue if this object holds a value of that type,
		///otherwise throws an InvalidCastException.</summary>
		public TValue GetValue <TValue>() {
			// The check is on the closed generic type, so TValue must match T exactly; asking for
			// a base class, an interface or object throws even when the held value would convert.
			if (this is TypedValue<TValue> typedValue) {
				return typedValue.value;
			}
			throw new InvalidCastException(string.Format(CultureInfo.InvariantCulture, "Cannot cast from type {0} to {1}", typeof(T), typeof(TValue)));

		}

		///<summary>Returns the runtime type of the held value.</summary>
		public Type GetValueType () {
			// This is the runtime type of the value, which can be a subclass of T; a null value
			// makes this throw rather than return T.
			return value.GetType();
		}

		///<summary>Returns the string representation of the held value.</summary>
		public string GetValueString () {
			// A null value makes this throw.
			return value.ToString();
		}

	}
}
