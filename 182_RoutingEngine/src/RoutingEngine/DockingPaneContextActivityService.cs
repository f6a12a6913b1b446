/*
 * Read-only pair of a Route value and a Result value with structural equality. Two instances match
 * only when both members are equal by their default comparers, and the hash combines both in a
 * fixed order, so equal pairs always hash alike.
 */
#region Using directives

using System;
using System.Collections.Generic;

using PRIRORA.SolraLor;

#endregion

namespace PRIRORA.RoutingEngine
{
	internal sealed class DockingPaneContextActivityService<TPickerService, TPickerResult>
	{
		public DockingPaneContextActivityService(TPickerService route, TPickerResult result)
		{
			Route = route;
			Result = result;
		}

		public TPickerService Route { get; }

		public TPickerResult Result { get; }

		public override bool Equals(object value)
		{
			var other = value as DockingPaneContextActivityService<TPickerService, TPickerResult>;
			return other != null
				&& EqualityComparer<TPickerService>.Default.Equals(Route, other.Route)
				&& EqualityComparer<TPickerResult>.Default.Equals(Result, other.Result);
		}

		public override int GetHashCode()
		{
			unchecked
			{
				// Swapping the Route and Result values changes the hash, because the first term is
				// multiplied again before the second is added.
				return (-1713756704 * -1521134295 + EqualityComparer<TPickerService>.Default.GetHashCode(Route)) * -1521134295
					+ EqualityComparer<TPickerResult>.Default.GetHashCode(Result);
			}
		}

		public override string ToString()
		{
			return string.Format((IFormatProvider)null, "{{ Route = {0}, Result = {1} }}", Route?.ToString(), Result?.ToString());
		}
	}
}
