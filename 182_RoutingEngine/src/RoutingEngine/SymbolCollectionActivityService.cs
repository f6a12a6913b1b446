/*
 * Sealed immutable pair of a type value and a destination address that compares by content. Equals
 * holds only when both members match by their default comparers; the hash folds in the type first
 * and the address second; ToString lists both.
 */
#region Using directives

using System;
using System.Collections.Generic;

using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Domains.Interfaces;
using PRIRORA.UtilsLib;

#endregion

namespace PRIRORA.RoutingEngine
{
	internal sealed class SymbolCollectionActivityService<TArtifactIndexProvider, TImageTemplateItem>
	{
		public SymbolCollectionActivityService(TArtifactIndexProvider type, TImageTemplateItem destAddress)
		{
			this.type = type;
			this.destAddress = destAddress;
		}

		public TArtifactIndexProvider type { get; }

		public TImageTemplateItem destAddress { get; }

		public override bool Equals(object value)
		{
			// Returns false for null, for other classes and for other type arguments, since each
			// makes the as-cast null.
			var other = value as SymbolCollectionActivityService<TArtifactIndexProvider, TImageTemplateItem>;
			return other != null
				&& EqualityComparer<TArtifactIndexProvider>.Default.Equals(type, other.type)
				&& EqualityComparer<TImageTemplateItem>.Default.Equals(destAddress, other.destAddress);
		}

		public override int GetHashCode()
		{
			unchecked
			{
				// Unchecked arithmetic lets the product wrap instead of throwing on overflow.
				return (-678130487 * -1521134295 + EqualityComparer<TArtifactIndexProvider>.Default.GetHashCode(type)) * -1521134295
					+ EqualityComparer<TImageTemplateItem>.Default.GetHashCode(destAddress);
			}
		}

		public override string ToString()
		{
			return string.Format((IFormatProvider)null, "{{ type = {0}, destAddress = {1} }}", type?.ToString(), destAddress?.ToString());
		}
	}
}
