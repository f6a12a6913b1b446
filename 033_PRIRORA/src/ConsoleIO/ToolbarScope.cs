using System;
using System.Collections.Generic;

namespace ConsoleIO
{
	/// <summary>
	/// Immutable pairing of an id and a name of any two types, assigned in the constructor and
	/// exposed through private-setter properties, with equality, hashing and a brace-style ToString
	/// all built from both values.
	/// </summary>
	internal sealed class ToolbarScope<T0, T1>
	{
		public ToolbarScope(T0 parentName, T1 lastSyncObject)
		{
			this.id = parentName;
			this.name = lastSyncObject;
		}

		public T0 id { get; private set; }
		public T1 name { get; private set; }

		public override String ToString() { return "{ id = " + this.id + ", name = " + this.name + " }"; }

		/// <summary>
		/// Any other type, including another generic instantiation or null, yields false; fields
		/// compare through default comparers.
		/// </summary>
		public override Boolean Equals(Object value)
		{
			var casted = value as ToolbarScope<T0, T1>;
			return casted != null &&
			       EqualityComparer<T0>.Default.Equals(this.id, casted.id) &&
			       EqualityComparer<T1>.Default.Equals(this.name, casted.name);
		}

		/// <summary>
		/// Unchecked arithmetic lets the products wrap; the id hash gets multiplied twice, so
		/// swapped values usually hash differently.
		/// </summary>
		public override Int32 GetHashCode()
		{
			var temp = -431303651;
			unchecked
			{
				temp = -1521134295 * temp + EqualityComparer<T0>.Default.GetHashCode(this.id);
				temp = -1521134295 * temp + EqualityComparer<T1>.Default.GetHashCode(this.name);
			}
			return temp;
		}
	}
}
