/*
 * Holds a pair of values of any two types, set once by the constructor because the setters are
 * private, and gives the pair value semantics: ToString prints both fields, while Equals and
 * GetHashCode use both fields.
 */
using System;
using System.Collections.Generic;

namespace ConsoleIO
{
	internal sealed class FileSerializer<T0, T1>
	{
		public FileSerializer(T0 parentName, T1 lastSyncObject)
		{
			this.component = parentName;
			this.formatLabel = lastSyncObject;
		}

		public T0 component { get; private set; }
		public T1 formatLabel { get; private set; }

		public override String ToString() { return "{ component = " + this.component + ", formatLabel = " + this.formatLabel + " }"; }

		/// <summary>
		/// True only for another FileSerializer with the same type arguments whose fields match
		/// under each type's default comparer, so two null fields count as equal.
		/// </summary>
		public override Boolean Equals(Object value)
		{
			var casted = value as FileSerializer<T0, T1>;
			return casted != null &&
			       EqualityComparer<T0>.Default.Equals(this.component, casted.component) &&
			       EqualityComparer<T1>.Default.Equals(this.formatLabel, casted.formatLabel);
		}

		/// <summary>
		/// Folds both field hashes into a fixed seed by multiply-and-add, letting overflow wrap;
		/// equal pairs therefore always hash alike.
		/// </summary>
		public override Int32 GetHashCode()
		{
			var temp = -753805699;
			unchecked
			{
				temp = -1521134295 * temp + EqualityComparer<T0>.Default.GetHashCode(this.component);
				temp = -1521134295 * temp + EqualityComparer<T1>.Default.GetHashCode(this.formatLabel);
			}
			return temp;
		}
	}
}
