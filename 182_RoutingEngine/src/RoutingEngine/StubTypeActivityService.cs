/*
 * Immutable pairing of a route value and a source address with equality by value. Both members
 * take part in Equals and GetHashCode through their types' default comparers, so equal pairs hash
 * alike and can key a dictionary.
 */
#region Using directives

using System;
using System.Collections.Generic;

using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

#endregion

namespace PRIRORA.RoutingEngine
{
	internal sealed class StubTypeActivityService<TButtonViewItem, TStringProviderItem>
	{
		public StubTypeActivityService(TButtonViewItem route, TStringProviderItem sourceAddress)
		{
			this.route = route;
			this.sourceAddress = sourceAddress;
		}

		public TButtonViewItem route { get; }

		public TStringProviderItem sourceAddress { get; }

		public override bool Equals(object value)
		{
			var other = value as StubTypeActivityService<TButtonViewItem, TStringProviderItem>;
			return other != null
				&& EqualityComparer<TButtonViewItem>.Default.Equals(route, other.route)
				&& EqualityComparer<TStringProviderItem>.Default.Equals(sourceAddress, other.sourceAddress);
		}

		public override int GetHashCode()
		{
			unchecked
			{
				// Unchecked lets the multiply-and-add wrap on overflow rather than throw.
				return (-1770956012 * -1521134295 + EqualityComparer<TButtonViewItem>.Default.GetHashCode(route)) * -1521134295
					+ EqualityComparer<TStringProviderItem>.Default.GetHashCode(sourceAddress);
			}
		}

		public override string ToString()
		{
			// Doubled braces in the format string print as literal braces; a null member appears
			// as empty text.
			return string.Format((IFormatProvider)null, "{{ route = {0}, sourceAddress = {1} }}", route?.ToString(), sourceAddress?.ToString());
		}
	}
}
