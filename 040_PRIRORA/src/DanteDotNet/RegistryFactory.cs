/*
 * Holds an immutable pair of generic values behind read-only properties, with value equality over
 * both fields and a braced text form; the attribute accepts a string argument and keeps nothing.
 */
using System;
using System.Collections.Generic;

namespace PRIRORA.DanteDotNet
{
	internal sealed class RegistryFactory<T0, T1>
	{
		readonly T0 nameToken;

		readonly T1 reasonCount;

		public RegistryFactory(T0 nameToken, T1 reasonCount)
		{
			this.nameToken = nameToken;
			this.reasonCount = reasonCount;
		}

		public T0 networkId
		{
			get
			{
				return this.nameToken;
			}
		}

		public T1 resource
		{
			get
			{
				return this.reasonCount;
			}
		}

		public override bool Equals(object value)
		{
			RegistryFactory<T0, T1> e = value as RegistryFactory<T0, T1>;
			// The class is sealed, so "as" succeeds only for the same closed generic type; each
			// field is then compared with its default comparer.
			return e != null && EqualityComparer<T0>.Default.Equals(nameToken, e.nameToken) && EqualityComparer<T1>.Default.Equals(reasonCount, e.reasonCount);
		}

		public override int GetHashCode()
		{
			// Mixes a fixed seed with each field's hash by multiply-and-add.
			return ((unchecked(-788459637 * -1521134295) + EqualityComparer<T0>.Default.GetHashCode(nameToken)) * -1521134295) + EqualityComparer<T1>.Default.GetHashCode(reasonCount);
		}

		public override string ToString()
		{
			// A null field prints as empty text, e.g. "{ networkId = , resource = 5 }".
			return string.Format(null, "{{ networkId = {0}, resource = {1} }}", nameToken != null ? nameToken.ToString() : null, reasonCount != null ? reasonCount.ToString() : null);
		}
	}

	class AssemblyInfoAttribute : Attribute
	{
		public AssemblyInfoAttribute(string str)
		{
		}
	}
}
