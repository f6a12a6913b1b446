/*
 * Holder for an object to assign and a terminal slot number, fixed at construction and never
 * changed. Equality needs both members equal under their default comparers, GetHashCode mixes
 * both, and ToString prints them in braces, which makes instances usable as keys in hashed
 * collections.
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
	internal sealed class PluginOptionsActivityService<TArtifactReferenceItem, TPlaneNumber>
	{
		public PluginOptionsActivityService(TArtifactReferenceItem objectToAssign, TPlaneNumber terminalSlotNumber)
		{
			this.objectToAssign = objectToAssign;
			this.terminalSlotNumber = terminalSlotNumber;
		}

		public TArtifactReferenceItem objectToAssign { get; }
		public TPlaneNumber terminalSlotNumber { get; }

		public override bool Equals(object value)
		{
			// A null or foreign argument fails the cast and compares unequal.
			var other = value as PluginOptionsActivityService<TArtifactReferenceItem, TPlaneNumber>;
			return other != null
				&& EqualityComparer<TArtifactReferenceItem>.Default.Equals(objectToAssign, other.objectToAssign)
				&& EqualityComparer<TPlaneNumber>.Default.Equals(terminalSlotNumber, other.terminalSlotNumber);
		}

		public override int GetHashCode()
		{
			unchecked
			{
				return (1119516480 * -1521134295 + EqualityComparer<TArtifactReferenceItem>.Default.GetHashCode(objectToAssign)) * -1521134295
					+ EqualityComparer<TPlaneNumber>.Default.GetHashCode(terminalSlotNumber);
			}
		}

		public override string ToString()
		{
			// A null member prints as empty text, because the null-conditional yields null and
			// Format writes a null argument as empty.
			return string.Format((IFormatProvider)null, "{{ objectToAssign = {0}, terminalSlotNumber = {1} }}", objectToAssign?.ToString(), terminalSlotNumber?.ToString());
		}
	}
}
