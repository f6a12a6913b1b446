/*
 * Immutable generic pair of a destination-leg value and a source-legs value that compares by
 * value, so it can key a dictionary or set. Equals, GetHashCode and ToString all use both
 * components, each compared and hashed with its type's default comparer.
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
	internal sealed class ActionDesignerActivityService<TUpdateOperationService, TInvokerInstanceService>
	{
		public ActionDesignerActivityService(TUpdateOperationService destLeg, TInvokerInstanceService sourceLegs)
		{
			this.destLeg = destLeg;
			this.sourceLegs = sourceLegs;
		}

		public TUpdateOperationService destLeg { get; }

		public TInvokerInstanceService sourceLegs { get; }

		public override bool Equals(object value)
		{
			// The as-cast gives null for any other type, including another generic instantiation
			// of this class, so Equals is then false.
			var other = value as ActionDesignerActivityService<TUpdateOperationService, TInvokerInstanceService>;
			return other != null
				&& EqualityComparer<TUpdateOperationService>.Default.Equals(destLeg, other.destLeg)
				&& EqualityComparer<TInvokerInstanceService>.Default.Equals(sourceLegs, other.sourceLegs);
		}

		public override int GetHashCode()
		{
			unchecked
			{
				// Unchecked lets the multiply-and-add wrap on overflow instead of throwing; a null
				// component hashes to zero through the default comparer.
				return (-88786782 * -1521134295 + EqualityComparer<TUpdateOperationService>.Default.GetHashCode(destLeg)) * -1521134295
					+ EqualityComparer<TInvokerInstanceService>.Default.GetHashCode(sourceLegs);
			}
		}

		public override string ToString()
		{
			return string.Format((IFormatProvider)null, "{{ destLeg = {0}, sourceLegs = {1} }}", destLeg?.ToString(), sourceLegs?.ToString());
		}
	}
}
