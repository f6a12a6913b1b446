/*
 * Immutable pair of a device type and ports with value semantics. Equality and hashing both
 * combine the two fields through the default EqualityComparer of each type, so two instances with
 * equal fields behave as the same dictionary key. ToString prints both fields by name.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace PRIRORA.Blacklight
{
	internal sealed class ConditionEditor<
	TDeviceType, 
	TPorts>
	{
		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private readonly TDeviceType deviceTypeValue;
	
		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private readonly TPorts portsValue;
	
		[System.Diagnostics.DebuggerHidden]
		public
		ConditionEditor (
	TDeviceType  deviceTypeValue, 
	TPorts  portsValue)
		{
			this. deviceTypeValue =  deviceTypeValue;
			this. portsValue =  portsValue;
		}
	
		public
	TDeviceType  deviceType
		{
			get	{ return  deviceTypeValue; }
		}
	
		public
	TPorts  ports
		{
			get	{ return  portsValue; }
		}
	
		[DebuggerHidden]
		public
	override
	bool
		Equals (
		object value)
		{
			ConditionEditor<
	TDeviceType, 
	TPorts > other = value as ConditionEditor<
	TDeviceType, 
	TPorts >;
			// Null, or an object of any other type, compares unequal; the default comparers treat
			// two null fields as equal.
			return other !=
				null && EqualityComparer<
	TDeviceType>.Default.Equals(this. deviceTypeValue, other. deviceTypeValue) && EqualityComparer<
	TPorts>.Default.Equals(this. portsValue, other. portsValue)
				;
		}
	
		[DebuggerHidden]
		public
	override
	int
		GetHashCode ()
		{
			// The constant product overflows int, so it needs unchecked to compile; each field's
			// hash is then added and the running value multiplied again.
			return
	((unchecked(
	338916648 * -1521134295) +
	EqualityComparer<
	TDeviceType>.Default.GetHashCode(this. deviceTypeValue)) * -1521134295 +
	EqualityComparer<
	TPorts>.Default.GetHashCode(this. portsValue))
	;
		}
	
		[DebuggerHidden]
		public
	override
	string
		ToString ()
		{
			// A null field is passed as a null argument, which string.Format renders as empty
			// text.
			return string. Format (null, "{{ deviceType = {0}, ports = {1} }}", new
	object[] {this. deviceTypeValue == null ? null : this. deviceTypeValue.ToString(), this. portsValue == null ? null : this. portsValue.ToString()});
		}
	}
	
}
