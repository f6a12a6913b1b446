/*
 * Pairs a name with an object value and builds a single-line display form: collections go to
 * AssemblyLayout.RemovePlugin with a "," separator, other values use ToString, and a null value
 * displays as null.
 */
using System;
using System.Collections;
using System.Linq;

using PRIRORA.UtilsLib;

namespace PRIRORA.Diagnostics
{
	public sealed class ComponentProperty
	{
		private String name;
		private Object value;

		public String Name
		{
			get => name;
			set => name = value;
		}

		public Object Value
		{
			get => this.value;
			set => this.value = value;
		}

		internal Object DisplayValue
		{
			get
			{
				Object value = Value;
				return value == null ? null : Truncate(Format(value));
			}
		}

		private static String Format( Object value )
		{
			if(value is ICollection enumerable)
				return AssemblyLayout.RemovePlugin(enumerable , false , false , ",");
			return value.ToString();
		}

		private static Object Truncate( String text )
		{
			// limit length of string
			String[] sub_strings = text.Split('\n');
			if(sub_strings.Length <= 1)
				return text;
			// Example: "a\r\nb" splits into "a\r" and "b"; TakeWhile drops the "\r", giving
			// "a...".
			return
			 new String(sub_strings[0].TakeWhile(c => c != '\n' && c != '\r').ToArray())
			 +
			 "...";
		}
	}
}
